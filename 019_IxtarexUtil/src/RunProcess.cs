using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
	/// <summary>
	/// Simple wrapper for .Net Process object to easily run a command as a new process and wait for it to terminate.
	/// </summary>
	public class RunProcess
	{
		private Process process;
		private ProcessStartInfo info;
		private bool outputConsole;
		private bool saveOutput;

		/// <summary>
		/// Constructor that takes the full command line with the path of the exec and its arguments.
		/// </summary>
		/// <param name="command">The full command line string (ex : "C:/app.exe ./data/run.json -t").</param>
		public RunProcess(string command)
		{
			// The path ends at the first space, so a path that itself contains spaces needs the
			// two-argument constructor.
			int iFirstSpace = command.IndexOf(' ');
			if (iFirstSpace < 0)
				iFirstSpace = command.Length;
			string processPath = command.Substring(0, iFirstSpace).Trim();
			string arguments = command.Substring(iFirstSpace, command.Length - iFirstSpace).Trim();
			Init(processPath, arguments);
		}

		/// <summary>
		/// Constructor that takes the processPath seperated from the arguments.
		/// </summary>
		/// <param name="processPath">The path to the exec to run for this process.</param>
		/// <param name="arguments">The arguments to pass to the program</param>
		public RunProcess(string processPath, string arguments)
		{
			Init(processPath, arguments);
		}

		/// <summary>
		/// Common constructor logic.
		/// </summary>
		/// <param name="processPath">The path to the exec to run for this process.</param>
		/// <param name="arguments">The arguments to pass to the program</param>
		private void Init(string processPath, string arguments)
		{
			// Both streams are redirected with shell execution off, which .NET requires for
			// BeginOutputReadLine and BeginErrorReadLine.
			info = new ProcessStartInfo
			{
				FileName = processPath,
				ErrorDialog = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
				UseShellExecute = false,
				Arguments = arguments
			};
			process = null;
			outputConsole = true;
			saveOutput = false;
		}

		/// <summary>
		/// Execute the process and wait for it to terminate.
		/// </summary>
		/// <param name="outputConsole">
		/// If set to <c>false</c> the launched command outputs are not written to the local console.
		/// </param>
		/// <param name="saveOutput">If set to <c>true</c> the command output is saved to the Output string.</param>
		public bool Run(bool outputConsole = true, bool saveOutput = false, bool blocking = true, CancellationToken ct = default)
		{
			// Any process left from an earlier run is released before a new one starts.
			DisposeProcess();

			this.outputConsole = outputConsole;
			this.saveOutput = saveOutput;

			try
			{
				// The started process is kept in the field, so in non-blocking mode it stays alive
				// until Kill or DisposeProcess is called.
				process = Process.Start(info);
				{
					if (process != null)
					{
						try
						{
							#region Outputs Redirects

							// Redirect output buffers to local process console
							// Subscribe to standard and error output events
							process.OutputDataReceived += process_OutputDataReceived;
							// Standard error goes to the same handler, so both streams interleave
							// in Output and the event.
							process.ErrorDataReceived += process_OutputDataReceived;
					
							// Start asynchronous reads on them
							process.BeginOutputReadLine();
							process.BeginErrorReadLine();

							#endregion

							if (blocking)
							{
								// wait for the process to end
								while (!process.HasExited && !ct.IsCancellationRequested)
									Thread.Sleep(10);
				
								// On cancellation the child is killed first, so the WaitForExit
								// below returns instead of waiting forever.
								if (ct.IsCancellationRequested)
									KillAll(process);

								// wait for process to exit
								process.WaitForExit();
								// refresh process status
								process.Refresh();
					
								var failure = false;
								// Any non-zero exit code counts as failure, including the code
								// left by a kill after cancellation.
								if (process.ExitCode != 0)
									failure = true;					
					
								DisposeProcess();
								return !failure;
							}
						}
			            catch
			            {
							DisposeProcess();
							return false;
			            }			            
		            }
	            } 
	        }
			catch (Exception e) when (ExceptionUtil.CanHandleException(e))
			{
				Log.Error("Process.Start exception for file '"+info.FileName+"'", exception: e);
				return false;
			}

			// Non-blocking runs return true as soon as the process has started.
			return true;
		}

		/// <summary>
		/// Explicitly dispose the process. Run should be used instead but it's possible to start a Run
		/// in non blocking mode and then ensure disposal of the execution manually later.
		/// </summary>
		public void DisposeProcess()
		{
			if (process != null)
			{
				process.Dispose();
				process = null;
			}
		}

		/// <summary>
		/// Kill the running process (if any).
		/// </summary>
		public void Kill()
		{
			if (process != null)
			{
				try
				{
					KillAll(process);
					process.WaitForExit();
				}
				finally
				{
					DisposeProcess();
				}
			}
		}
		private void KillAll(Process process)
		{
			if (process != null)
				RecursiveKill(process.Id);
		}
		private void RecursiveKill(int processId)
		{
			// protection against suicide
			if (processId == Process.GetCurrentProcess().Id)
				return;
			
			Stack<int> stack = new Stack<int>();
			stack.Push(processId);

			while (stack.Count > 0)
			{
				int id = stack.Pop();
				
				try
				{
					var process = Process.GetProcessById(id);
					process.Kill();
				}
				catch (ArgumentException)
				{
					// Process is already dead
					continue;
				}
			}
		}

		/// <summary>
		/// Event callback for the process output buffers redirect.
		/// </summary>
		/// <param name="sender">The process sending output data.</param>
		/// <param name="e">The output data event arguments.</param>
		private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			string outputData = e.Data;
			// A null line marks the end of a redirected stream and is not output.
			if (outputData == null)
				return;

			// Each line gets a newline back, since the reader strips it; the console write does
			// not add one.
			if (saveOutput)
				Output += outputData + "\n";

			// Write the output data from redirected process to the local process console
			if (outputConsole)
				Console.Write(outputData);

			OutputDataReceived?.Invoke(sender, new ItemEventArgs<string>(outputData));
		}

		public string Output { get; set; }

		public event ItemEventHandler<string> OutputDataReceived;
	}
}
