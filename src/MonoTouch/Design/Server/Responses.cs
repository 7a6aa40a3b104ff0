/*
 * The answers to the commands. An error answer carries the exception as a ProxiedException, so
 * the IDE can read it without the exception's own type.
 */
using System;
using Xamarin.Designer;

namespace MonoTouch.Design.Server {
	[Serializable]
	public abstract class CommandResponse {
	}

	[Serializable]
	public abstract class CommandResponse<T> : CommandResponse {
		public T Payload { get; set; }
	}

	[Serializable]
	public class CreateSessionResponse : CommandResponse<DesignSession> {
	}

	[Serializable]
	public class RenderStoryboardResponse : CommandResponse<object[]> {
	}

	[Serializable]
	public class PostResourcesResponse : CommandResponse<FontLibrary.FontInfo[]> {
	}

	[Serializable]
	public class PostAssembliesResponse : CommandResponse<SerializableDictionary<CustomClassInfo>> {
	}

	[Serializable]
	public class ConvertDocumentResponse : CommandResponse<string> {
	}

	[Serializable]
	public class RenderXamlResponse : CommandResponse<XamlViewer.RenderData> {
	}

	[Serializable]
	public class ExceptionErrorResponse : CommandResponse {
		public ExceptionErrorResponse (Exception exception)
		{
			Error = new ProxiedException (exception);
		}

		public ProxiedException Error { get; private set; }
	}

	// Asks the IDE to send the full document again.
	[Serializable]
	public class PartialReloadFailedErrorResponse : CommandResponse {
	}

	[Serializable]
	public class IPhoneDesignerException : Exception {
		public IPhoneDesignerException (string message) : base (message)
		{
		}
	}
}
