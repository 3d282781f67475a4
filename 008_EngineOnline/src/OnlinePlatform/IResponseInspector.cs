/*
 * Judges each HTTP attempt as accept, retry, abort or throw, carrying state that GetInitialState
 * starts.
 */
using System;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
	public interface IResponseInspector
	{
		InspectionResult Inspect(ResponseInspectorState state, HttpRequestMessage request, HttpResponseMessage response, Exception exception);

		ResponseInspectorState GetInitialState();
	}
}
