using UnityEngine;

/// <summary>
/// Thin bridge over the SDK's Java publish wrapper for the program it was made ready for.
/// </summary>
class NicoNicoPublisherAndroid : NicoNicoPublisher
{
	private Program program;
	private AndroidJavaObject publisherObject;

	public NicoNicoPublisherAndroid (Program program, AndroidJavaObject javaObject)
	{
		this.program = program;
		publisherObject = javaObject;
	}

	public override Program PublishProgram {
		get {
			return program;
		}
	}

	public override void StartPublishing () {
		publisherObject.Call("startPublishing");
	}
}
