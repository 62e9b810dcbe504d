// Stand-in for the RetinaPro atlas plug-in: the device names it picks, settable.
public class retinaProAtlasController {
	public static string realDeviceName = "iphone";
	public static string currentDeviceName = "iphone";
}
