/*
 * Drives post-processing for one view across a frame. OnBeforeRender collects enabled IPostProcess
 * components, sorted by the render layer each one parses from its RenderLayer expression, into a
 * queue. BeginPostProcess arms the chain, and the World render-layer events then flush queued
 * processes whose layer is below each layer as it starts. EndPostProcess flushes the rest.
 * Processes ping-pong between a ring of equally sized scene targets, and the last pass writes to
 * the final target. A deferred renderer gets its own pooled target, which shares depth with the
 * current scene target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	internal class PostProcessChain : IDisposable
	{
		public PostProcessChain(PostProcessManager postProcessManager)
		{
			this.postProcessManager = postProcessManager;
			HasDepthTexture = PostProcessManager.EnableDepthTextureUsage;
			// The World events are static, so every chain stays subscribed until Dispose and
			// relies on the began flag to ignore layers outside its own Begin/End pair.
			World.BeginRenderLayer += World_OnBeginRenderLayer;
			World.EndRenderLayer += World_OnEndRenderLayer;
		}

		/// <summary>
		/// The size comes from the final target scaled by RenderTargetSizeScale and truncated, with
		/// zero clamped to 1. For example, 1920x1080 at 0.5 gives 960x540, and a scale small enough
		/// to truncate to 0 gives 1.
		/// </summary>
		private void GetDimensions(out int targetWidth, out int targetHeight)
		{
			if(PostProcessManager.RenderTargetSizeScale != 1f)
			{
				targetWidth = (int)(finalTarget.Width * PostProcessManager.RenderTargetSizeScale);
				targetHeight = (int)(finalTarget.Height * PostProcessManager.RenderTargetSizeScale);

				targetWidth = targetWidth != 0 ? targetWidth : 1;
				targetHeight = targetHeight != 0 ? targetHeight : 1;
			}
			else
			{
				targetWidth = finalTarget.Width;
				targetHeight = finalTarget.Height;
			}
		}

		/// <summary>
		/// Processes with no layer expression default to the PostProcess layer. Otherwise the
		/// expression is evaluated and rounded away from zero, so 2.5 becomes 3 and -2.5 becomes
		/// -3.
		/// </summary>
		private int GetProcesLayer(IPostProcess process)
		{
			int layer = World.RenderLayer.PostProcess.ToInt();
			if(!string.IsNullOrEmpty(process.RenderLayer))
			{
				float layerf;
				MathExpression.ParseAndEvaluate(process.RenderLayer, SceneNodeUserData.GetRenderLayerValue, out layerf);
				layer = (int)Math.Round(layerf, 0, MidpointRounding.AwayFromZero);
			}
			return layer;
		}

		public void OnBeforeRender(World world)
		{
			List<IPostProcess> activeComponents = new List<IPostProcess>();
			// The queue is rebuilt every frame, so a process disabled since the last frame is
			// simply not re-enqueued.
			processQueue.Clear();
			// OrderBy is a stable sort, so processes on the same layer keep the order given by the
			// Ordered enumeration.
			IOrderedEnumerable<IPostProcess> ppsOrdered = world.EnumerateActiveComponents<IPostProcess>(ComponentGroupOptions.Ordered).Where(p => p.PostProcessEnabled).OrderBy(GetProcesLayer);
			activeComponents.AddRange(ppsOrdered);

			// Gamma and exposure fallbacks are installed only when the world has no active
			// component that handles them, and they are released again once such a component
			// appears.
			if(!world.Headless)
			{
				if(!world.EnumerateActiveComponents<IGammaHandler>(ComponentGroupOptions.None).Any())
				{
					if(gammaPostProcess == null)
					{
						gammaPostProcess = new GammaPostProcess();
					}
					// The fallback gamma process is appended after the sorted processes, so it is
					// queued last whatever layer it reports.
					activeComponents.Add(gammaPostProcess);
				}
				else if(gammaPostProcess != null)
				{
					gammaPostProcess.Dispose();
					gammaPostProcess = null;
				}

				if(!world.EnumerateActiveComponents<IExposureHandler>(ComponentGroupOptions.None).Any())
				{
					if(neutralExposure == null && activeComponents.Count > 0)
					{
						float value = GameMath.Log(0.18f, 2.0f);
						neutralExposure = Texture2D.FromGenerator(1, 1, (x, y) => new Color(value, value, value, value), PixelFormat.R16f);
					}
					Material.GetGlobalParameter("exposureTexture").SetValue(neutralExposure);
					Material.GetGlobalParameter("exposureCompensation").SetValue(0.0f);
				}
				else
				{
					neutralExposure?.Dispose();
					neutralExposure = null;
				}
			}

			// At this point deferredComponent still holds the renderer found on the previous call;
			// it is refreshed below. The pass-through process keeps the queue non-empty, which
			// makes BeginLayer prepare the scene targets that BeginDeferred needs.
			if(deferredComponent != null && activeComponents.Count == 0)
			{
				activeComponents.Add(new PassThroughPostProcess());
			}

			targetsCount = PostProcessManager.RenderTargetCount;
			foreach(IPostProcess pp in activeComponents)
			{
				// The ring needs at least as many targets as the longest process has passes. For
				// example, RenderTargetCount 2 and a 3-pass process give 3 targets.
				targetsCount = Math.Max(targetsCount, pp.PostProcessPassCount);
				processQueue.Enqueue(Tuple.Create(GetProcesLayer(pp), pp));
			}

			deferredComponent = world.EnumerateActiveComponents<IDeferredRenderer>(ComponentGroupOptions.Ordered).FirstOrDefault();
			if(activeComponents.Count == 0 && PostProcessManager.RenderTargetSizeScale != 1f && PostProcessManager.RenderTargetSizeScale != lastRenderTargetScale)
			{
				lastRenderTargetScale = PostProcessManager.RenderTargetSizeScale;			
			}
		}

		public void BeginPostProcess(World world, RenderTarget finalTarget)
		{
			this.finalTarget = finalTarget;
			// The clear colour follows the camera in linear space, falling back to black. Alpha is
			// forced to 0 either way.
			clearColor = world.RenderInfo.Camera?.ClearColor.ToLinearGamma() ?? Color.Black;
			clearColor.A = 0.0f;
			began = true;
		}

		void World_OnBeginRenderLayer(int renderLayer)
		{
			if(!began)
			{
				return;
			}
		
			if(renderLayer == World.RenderLayer.Deferred.ToInt())
			{
				BeginDeferred();
			}
			else
			{
				BeginLayer(renderLayer);
			}
		}

		void World_OnEndRenderLayer(int renderLayer)
		{
			if(!began)
			{
				return;
			}

			if(renderLayer == World.RenderLayer.Deferred.ToInt())
			{
				EndDeferred();
			}
			else
			{
				EndLayer(renderLayer);
			}
		}

		private void BeginDeferred()
		{
			int targetWidth, targetHeight;
			GetDimensions(out targetWidth, out targetHeight);

			// The deferred target uses the renderer's own formats at the scaled scene size.
			// Borrowing depth from the current main scene target means deferred geometry tests
			// against the same depth buffer.
			deferredTarget = RenderTarget.GetPooledTarget(targetWidth, targetHeight, deferredComponent.Formats, DepthFormat.None, RenderTargetOptions.None);
			deferredTarget.ShareDepthFrom(sceneTargets[mainTargetIdx]);

			GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(deferredTarget, GraphicsSystem.ThreadMode.Parallel, clearColor, ClearBufferBit.All);
		}

		private void EndDeferred()
		{
			GameApplication.Instance.GetSystem<GraphicsSystem>().UnsetRenderTarget();

			// The compositor writes the deferred result into the current main scene target, so
			// later layers and processes see it.
			deferredComponent.Compositor.PostProcess(deferredTarget, sceneTargets[mainTargetIdx], GameApplication.Instance.World.RenderInfo, 0);

			// The depth share is dropped before the target goes back to the pool, so the next user
			// of the pooled target does not inherit this scene's depth.
			deferredTarget.ShareDepthFrom(null);
			RenderTarget.ReleasePooledTarget(deferredTarget);
		}

		private void BeginLayer(int renderLayer)
		{
			// Targets are prepared lazily on the first qualifying layer. Any queued process whose
			// layer is below the layer now starting is applied before that layer draws.
			if(processQueue.Count > 0 && renderLayer >= -16383)
			{
				if(!setupDone)
				{
					PrepareTargets();
					setupDone = true;
				}

				if(processQueue.Peek().Item1 < renderLayer)
				{
					ApplyLayerProcesses(renderLayer);
				}
			}
			else
			{
				GraphicsSystem graphicsSystem = GameApplication.Instance.GetSystem<GraphicsSystem>();
				// With nothing to post-process, the scene renders straight into the final target,
				// which is bound only if no target is already set.
				if(!graphicsSystem.HasRenderTarget())
				{
					graphicsSystem.SetRenderTarget(finalTarget, GraphicsSystem.ThreadMode.Parallel, clearColor, ClearBufferBit.All);
				}
			}
		}

		private void EndLayer(int renderLayer)
		{
		}

		private void ValidateTargets()
		{
			int targetWidth, targetHeight;
			GetDimensions(out targetWidth, out targetHeight);

			// When the ring size changes, existing targets are carried over by index. Surplus ones
			// are disposed, and new slots start null so the loop below creates them.
			if(sceneTargets == null || sceneTargets.Count != targetsCount)
			{
				var tmpSceneTargets = sceneTargets;
				var tmpPpTargets = postProcessTargets;

				sceneTargets = Enumerable.Repeat(null as RenderTarget, targetsCount).ToList();
				postProcessTargets = Enumerable.Repeat(null as RenderTarget, targetsCount).ToList();

				if(tmpSceneTargets != null)
				{
					for(int i = 0, count = GameMath.Min(tmpSceneTargets.Count, sceneTargets.Count); i < count; ++i)
					{
						sceneTargets[i] = tmpSceneTargets[i];
						postProcessTargets[i] = tmpPpTargets[i];
					}
					if(tmpSceneTargets.Count > sceneTargets.Count)
					{
						for(int i = sceneTargets.Count; i < tmpSceneTargets.Count; ++i)
						{
							tmpSceneTargets[i]?.Dispose();
							tmpPpTargets[i]?.Dispose();
						}
					}
				}
			}

			for(int i = 0; i < sceneTargets.Count; ++i)
			{
				if(sceneTargets[i] == null || sceneTargets[i].Width != targetWidth || sceneTargets[i].Height != targetHeight)
				{
					sceneTargets[i]?.Dispose();
					postProcessTargets[i]?.Dispose();

					// Only target 0 owns a depth-stencil buffer (and a depth texture when
					// enabled). The others share it, so every target in the ring sees the same
					// depth.
					sceneTargets[i] = new RenderTarget(
						targetWidth,
						targetHeight,
						PostProcessManager.RenderTargetPixelFormat,
						i == 0 ? DepthFormat.Depth24Stencil8 : DepthFormat.None,
						HasDepthTexture && i == 0 ? RenderTargetOptions.DepthTexture : RenderTargetOptions.None
					);
						
					// Each scene target has a companion target built from it. ApplyLayerProcesses
					// writes to the companion instead of the scene target itself.
					postProcessTargets[i] = new RenderTarget(sceneTargets[i], TextureCubeFace.PositiveX, 0, false);

					if(i == 0) // The first scene target supports Antialiasing so when the first target is recreated and this is needed dispose and reinitialize antialiasing options.
					{
						antialiasedTarget?.Dispose();
						antialiasedTarget = null;
						// Resetting the setting to None makes the check below rebuild the
						// antialiased target whenever antialiasing is on, because it is derived
						// from target 0.
						currentAASetting = AntialiasingSetting.None;
					}
					else
					{
						sceneTargets[i].ShareDepthFrom(sceneTargets[0]);
					}
					sceneTargets[i].SetFullViewport();
					postProcessTargets[i].SetFullViewport();
				}
			}

			if(currentAASetting != PostProcessManager.RenderTargetAntialiasingSetting)
			{
				antialiasedTarget?.Dispose();
				antialiasedTarget = null;
				if(PostProcessManager.RenderTargetAntialiasingSetting != AntialiasingSetting.None)
				{
					antialiasedTarget = new RenderTarget(sceneTargets.First(), PostProcessManager.RenderTargetAntialiasingSetting);
					antialiasedTarget.SetFullViewport();
				}
				currentAASetting = PostProcessManager.RenderTargetAntialiasingSetting;
			}
		}

		private void PrepareTargets()
		{
			ValidateTargets();

			mainTargetIdx = 0;
			// The scene renders first into the antialiased target when one exists, otherwise into
			// scene target 0.
			GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(antialiasedTarget ?? sceneTargets[mainTargetIdx], GraphicsSystem.ThreadMode.Parallel, clearColor, ClearBufferBit.All);

		}

		public void EndPostProcess(World world)
		{
			if(!began)
			{
				throw new Exception("Invalid PostProcess state. EndPostProcess() called without BeginPostProcess().");
			}

			if(processQueue.Count > 0)
			{
				if(!setupDone)
				{
					PrepareTargets();
					setupDone = true;
				}
				// int.MaxValue makes ApplyLayerProcesses drain every remaining process regardless
				// of layer.
				ApplyLayerProcesses(int.MaxValue);
			}

			// Clearing both flags lets the next BeginPostProcess start a fresh frame, so targets
			// are prepared again on first use.
			setupDone = false;
			began = false;
		}

		private void ApplyLayerProcesses(int layer)
		{
			// Each process runs all of its passes. Every pass reads the current main target and
			// advances mainTargetIdx around the ring. With 2 targets the index goes 0, 1, 0, 1.
			while(processQueue.Count > 0 && (processQueue.Peek().Item1 < layer || layer == int.MaxValue))
			{
				IPostProcess pp = processQueue.Dequeue().Item2;
				// This is checked after dequeuing, so it is true when the next queued process
				// belongs to a later layer or the queue is empty.
				bool lastPpInLayer = processQueue.Count == 0 || !(processQueue.Peek().Item1 < layer);

				RenderTarget output;
				bool isSrcTargetDepthShared = false;
				for(int pass = 0; pass < pp.PostProcessPassCount; ++pass)
				{
					var source = sceneTargets[mainTargetIdx];
					mainTargetIdx = (mainTargetIdx + 1) % sceneTargets.Count;

					bool lastPassOnPp = lastPpInLayer && (pass == (pp.PostProcessPassCount - 1));
					bool lastPpOverall = processQueue.Count == 0;

					if(lastPassOnPp)
					{
						// The final pass of a layer goes to the final target if nothing is left to
						// run. Otherwise it goes to the next scene target, so later layers draw on
						// top of the processed image.
						output = lastPpOverall ? finalTarget : sceneTargets[mainTargetIdx];

						// When source and destination carry the same depth texture, the pass
						// writes into the companion target instead. The real destination is then
						// bound without clearing so its contents survive.
						if(source.DepthTexture != null && source.DepthTexture.Name.CompareTo(output.DepthTexture?.Name) == 0)
						{
							isSrcTargetDepthShared = true;
							output = postProcessTargets[mainTargetIdx];
						}

						output.ForceParallel = true;
					}
					else
					{
						output = postProcessTargets[mainTargetIdx];
					}

					pp.PostProcess(source, output, GameApplication.Instance.World.RenderInfo, pass);

					if(isSrcTargetDepthShared)
					{
						GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(lastPpOverall ? finalTarget : sceneTargets[mainTargetIdx], GraphicsSystem.ThreadMode.Parallel, clearColor, ClearBufferBit.None);
						isSrcTargetDepthShared = false;
					}

					if(lastPassOnPp && lastPpOverall)
					{
						// The chain drops its reference once the final target has been written.
						finalTarget = null;
					}

					if(lastPassOnPp)
					{
						output.ForceParallel = false;
					}
				}
			}
		}

		public void Dispose()
		{
			// Unsubscribing from the static events comes first, so no layer callback can reach
			// targets that are being disposed.
			World.BeginRenderLayer -= World_OnBeginRenderLayer;
			World.EndRenderLayer -= World_OnEndRenderLayer;

			if(sceneTargets != null)
			{
				sceneTargets.ForEach(x => x?.Dispose());
				postProcessTargets.ForEach(x => x?.Dispose());
			}

			antialiasedTarget?.Dispose();
			antialiasedTarget = null;
			currentAASetting = AntialiasingSetting.None;
			neutralExposure?.Dispose();
			neutralExposure = null;
			gammaPostProcess?.Dispose();
			gammaPostProcess = null;
		}

		public bool HasDepthTexture
		{
			get;
			set;
		}

		/// <summary>
		/// Each entry holds the parsed render layer and the process, in the order OnBeforeRender
		/// enqueued them.
		/// </summary>
		private Queue<Tuple<int, IPostProcess>> processQueue = new Queue<Tuple<int, IPostProcess>>();

		private PostProcessManager postProcessManager;

		private GammaPostProcess gammaPostProcess;

		private Texture neutralExposure;

		private RenderTarget antialiasedTarget;
		private AntialiasingSetting currentAASetting;

		private int targetsCount;
		private bool began;
		private bool setupDone;
		private Color clearColor;

		private RenderTarget finalTarget;

		private int mainTargetIdx;
		private List<RenderTarget> sceneTargets;
		private List<RenderTarget> postProcessTargets;

		private float lastRenderTargetScale = 1.0f;

		private RenderTarget deferredTarget;
		private IDeferredRenderer deferredComponent;
	}
}
