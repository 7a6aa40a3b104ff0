/*
 * The commands the IDE sends. Session commands carry the SessionId that CreateSession answered;
 * resources and assemblies travel as bytes.
 */
using System;
using System.Drawing;

namespace MonoTouch.Design.Server {
	[Serializable]
	public abstract class CommandRequest {
		/// <summary>
		/// Each request gets a new Guid when it is created; the setter can replace it.
		/// </summary>
		public Guid CommandId { get; set; } = Guid.NewGuid ();
	}

	[Serializable]
	public abstract class SessionCommandRequest : CommandRequest {
		public string SessionId { get; set; }
	}

	/// <summary>
	/// Carries no data; the answer is a CreateSessionResponse holding the new DesignSession.
	/// </summary>
	[Serializable]
	public class CreateSessionRequest : CommandRequest {
	}

	[Serializable]
	public class ConvertDocumentRequest : CommandRequest {
		public string Xml { get; set; }
		/// <summary>
		/// Names the format to convert Xml to; the answer is a ConvertDocumentResponse whose
		/// payload is a string.
		/// </summary>
		public string Format { get; set; }
	}

	[Serializable]
	public class RenderStoryboardRequest : SessionCommandRequest {
		public string Xml { get; set; }
		public string[] ViewsToHide { get; set; }
	}

	[Serializable]
	public class PostResourcesRequest : SessionCommandRequest {
		/// <summary>
		/// Answered by a PostResourcesResponse whose payload is an array of FontInfo.
		/// </summary>
		public ImageResource[] Resources { get; set; }
	}

	[Serializable]
	public class PostAssembliesRequest : SessionCommandRequest {
		/// <summary>
		/// Answered by a PostAssembliesResponse whose payload maps names to CustomClassInfo.
		/// </summary>
		public AssemblyResource[] Assemblies { get; set; }
	}

	[Serializable]
	public class RenderXamlRequest : SessionCommandRequest {
		public XamlRenderContext Context { get; set; }
	}

	[Serializable]
	public class ImageResource {
		public enum ResourceType { Image, Font }

		/// <summary>
		/// Tells whether Content holds an image or a font.
		/// </summary>
		public ResourceType Type { get; set; }
		public string ResourceName { get; set; }
		public byte[] Content { get; set; }
		public SizeF Size { get; set; }
	}

	[Serializable]
	public class AssemblyResource {
		public string Name { get; set; }
		public byte[] Content { get; set; }
		public byte[] Symbols { get; set; }
	}
}
