/*
 * Base class for every test: the constructor resets the engine and models, and Dispose restores
 * the console and stops any gateway. Tests run one at a time because they share static state such
 * as the console, PlayerPrefs and environment variables.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the tests share: a clean engine and models, the example's scene, the gateway on a free
/// loopback port, and the console's output.
/// </summary>
public abstract class Scene : IDisposable {
	protected string temp = Directory.CreateTempSubdirectory("game-test").FullName;
	Gateway gateway;
	StringWriter output = new StringWriter();
	TextWriter console = Console.Out;

	protected Scene() {
		// Destroys what an earlier test left under these names; LoadLevel then removes every other
		// root object not kept across loads.
		foreach (string name in new[] { "AppConfig", "AppModel", "ChronoModel", "LevelModel", "PlayerModel", "TextUtil", "_FacebookController" }) {
			UnityEngine.Object.Destroy(GameObject.Find(name));
		}
		Application.LoadLevel("Test");
		Prime31.FacebookAndroid.logout();
		// Tests change these, so each starts from the same screen height and gateway address.
		Screen.height = 960;
		AppConfig.Instance.GATEWAY_URL = "http://localhost:9/gateway/";
		Console.SetOut(TextWriter.Synchronized(output));
	}

	public void Dispose() {
		Console.SetOut(console);
		gateway?.Stop();
	}

	protected string Log {
		get { return output.ToString(); }
	}

	protected static UserVO Player {
		get { return PlayerModel.Instance.player; }
	}

	protected static Intro OpenMap() {
		Intro intro = WorldMapScene.Build();
		Engine.RunFrames(2.5f);
		return intro;
	}

	protected static T Field<T>(object target, string name) {
		// Reads a field by name, private ones included; a name that is not found gives a
		// NullReferenceException.
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	protected static Vector3 LevelPosition(Intro intro, float x, float y) {
		// Map-layout coordinates scaled by Intro's private mapMulty, with z set to -1.
		return new Vector3(x, y, 0) * Field<float>(intro, "mapMulty") + new Vector3(0, 0, -1);
	}

	/// <summary>Starts the gateway stand-in with these lives and points GATEWAY_URL at it.</summary>
	protected void StartGateway(double lives = 2.25, int slots = 5, int freeLives = 0) {
		WriteState(lives, slots, freeLives);
		// Port 0 lets the system pick a free loopback port, which is released and handed to the
		// gateway.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string url = "http://localhost:" + port + "/gateway/";
		gateway = new Gateway(url, Path.Combine(temp, "state.json"));
		gateway.Start();
		AppConfig.Instance.GATEWAY_URL = url;
	}

	protected void WriteState(double lives, int slots, int freeLives) {
		File.WriteAllText(Path.Combine(temp, "state.json"), "{\"lives\":" + lives.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"lifeSlots\":" + slots + ",\"freeLives\":" + freeLives + "}");
	}
}
