/*
 * Keeps one Exposure state per view, keyed by the view's ViewId. UpdateExposure copies this
 * component's settings into that state and advances it by a time step. OnRender publishes the
 * compensation and luminance texture as global material parameters. In manual mode no per-view
 * state is read: a black texture and a compensation derived from AbsoluteExposureIso100 are used.
 * OnCreate must run before manual-mode rendering so the black texture exists. OnDestroy frees
 * every per-view state.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Ixtarex.Engine
{
	[Component("Graphics/Post Process/Exposure", false)]
	public class ExposureComponent : Component, IExposureCompensated
	{
		private Texture blackTexture;
		private ToneMap toneMap;

		protected override void OnCreate()
		{
			blackTexture = Texture2D.FromSolidColor(Color.Black);
		}

		protected override void OnDestroy()
		{
			blackTexture?.Dispose();

			foreach (var exp in exposures)
			{
				exp.Value.Dispose();
			}
			exposures.Clear();
		}


		[Category("012.Decay")]
		public Time LightenHalfLife { get; set; } = Time.FromSeconds(0.5f);
		[Category("012.Decay")]
		public Time DarkenHalfLife { get; set; } = Time.FromSeconds(0.5f);
		[Category("011.Clamping")]
		public float MinExposure { get; set; } = -1000;
		[Category("011.Clamping")]
		public float MaxExposure { get; set; } = 1000;
		[Category("010.Histogram")]
		[Range(0f, 1f)]
		public float DarkIgnore { get; set; } = 0.8f; //Percentile inferior a partir da qual a luz nunca será mais escura do que a cena
		[Category("010.Histogram")]
		[Range(0f, 1f)]
		public float LightIgnore { get; set; } = 0.02f; //Percentile inferior a partir da qual o céu nunca será mais claro que a cena
		[Category("010.Histogram")]
		public float HistogramMinValue { get; set; } = -16f;
		[Category("010.Histogram")]
		public float HistogramMaxValue { get; set; } = 16f;

		[Category("009.General")]
		[TemplateIgnore]
		public ExposureModes ExposureMode { get; set; }

		[Category("009.General")]
		[TemplateIgnore]
		[EnabledIf(nameof(AutoExposureEnabled))]
		public float ExposureCompensation { get; set; }


		[Category("009.General")]
		[TemplateIgnore]
		[EnabledIf(nameof(AutoExposureDisabled))]
		public float AbsoluteExposureIso100 { get; set; } = 8;

		private bool AutoExposureDisabled => !AutoExposureEnabled;
		/// <summary>
		/// AutoLocked still counts as auto exposure, so its stored luminance is used, but
		/// AutoExposureUpdateEnabled is false for it.
		/// </summary>
		public bool AutoExposureEnabled => ExposureMode == ExposureModes.Auto || ExposureMode == ExposureModes.AutoLocked;
		public bool AutoExposureUpdateEnabled => AutoExposureEnabled && ExposureMode != ExposureModes.AutoLocked;

		public ToneMap ToneMap
		{
			get
			{
				// A cached tone map that is no longer Created is dropped and looked up again on
				// the GameObject; the result can still be null.
				if (toneMap != null && !toneMap.Created)
				{
					toneMap = null;
				}
				if (toneMap == null)
				{
					toneMap = GameObject.GetComponent<ToneMap>();
				}
				return toneMap;
			}
		}

		/// <summary>
		/// Entries are created lazily by GetExposure and disposed only in OnDestroy.
		/// </summary>
		private Dictionary<IntPtr, Exposure> exposures = new Dictionary<IntPtr, Exposure>(MoreRuntime.IntPtrEqualityComparer);

		public void UpdateExposure(RenderTarget source, RenderInfo renderInfo)
		{
			// Settings are copied on every call, so edits to this component reach an existing
			// view's state without recreating it.
			var exposure = GetExposure(renderInfo);
			exposure.MinExposure = MinExposure;
			exposure.MaxExposure = MaxExposure;
			exposure.HistogramMinValue = HistogramMinValue;
			exposure.HistogramMaxValue = HistogramMaxValue;
			exposure.LightenHalfLife = LightenHalfLife;
			exposure.DarkenHalfLife = DarkenHalfLife;
			exposure.DarkIgnore = DarkIgnore;
			exposure.LightIgnore = LightIgnore;

			// NOTE - inside running World, eye adaption is done relative to the DeltaTime of the world
			// It's only when the world is paused that editor view eye adaption is done relative to application DT
			var dt = World.IsRunning ? World.DeltaTime : GameApplication.Instance.ApplicationDeltaTime;

			// A zero step leaves the adaptation where it is while Update still receives the
			// current source.
			if (ExposureMode == ExposureModes.AutoLocked)
			{
				dt = Time.Zero;
			}

			exposure.Update(source, dt);
		}

		public float GetEffectiveCompensation(RenderInfo renderInfo)
		{
			if (!AutoExposureEnabled)
			{
				// Manual mode maps the absolute value so that 3 gives 0. The default of 8 gives
				// -(8 - 3) = -5.
				return -(AbsoluteExposureIso100 - 3f);
			}

			return ExposureCompensation;
		}

		public Texture GetLuminanceTexture(RenderInfo renderInfo)
		{
			if (!AutoExposureEnabled)
			{
				// Created in OnCreate, so this is null if rendering happens before that.
				return blackTexture;
			}
			return GetExposure(renderInfo).CurrentTexture;
		}
		public Exposure GetExposure(RenderInfo renderInfo)
		{
			Exposure exposure;
			if (!exposures.TryGetValue(renderInfo.ViewId, out exposure))
			{
				// Editor and game views get separate states because the flag is fixed when the
				// state is created.
				exposures[renderInfo.ViewId] = exposure = new Exposure(renderInfo.IsEditorView);
			}
			return exposure;
		}

		public override void OnRender(RenderInfo renderInfo)
		{
			// Global parameters are shared by all materials, so the values from the view rendered
			// last are the ones in effect.
			Material.GetGlobalParameter("exposureCompensation").SetValue(GetEffectiveCompensation(renderInfo));
			Material.GetGlobalParameter("exposureTexture").SetValue(GetLuminanceTexture(renderInfo));
		}
	}
}
