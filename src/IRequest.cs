/// <summary>
/// One remote call as RemoteManager sends it: the bytes to post, then the answer or the error.
/// </summary>
public interface IRequest {
	byte[] parsePostData();
	void parseResponse(byte[] data, string error);
}
