/// <summary>
/// Callback that receives a response as an untyped object.
/// </summary>
public delegate void OnResponseDelegate(object data);
