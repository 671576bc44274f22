/*
 * Chooses the logger, lag monitor, WebSocket client and audio manager implementations the client
 * uses, based on the host it runs in. GetPlatform identifies the host by probing for Godot's
 * GodotObject type. GetLogger, GetAudioManager and DefaultClientDetails each call it again rather
 * than caching the result. Audio managers are created by reflection: GetAudioManager picks a class
 * name from the platform and two flags, then LoadAudioManager loads the assembly and instantiates
 * that class, returning null if the class is absent.
 */
using System;
using System.Reflection;
using Zaltara.Client.Entities.Managers.Audio;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util.Monitor;
using Zaltara.Client.BitSwarm.IO.WebSocket;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Logging.Platform;

namespace Zaltara.Client.Util
{
	internal class ServiceProvider
	{
		private const String DOTNET_AUDIO_DLL_NAME = "ElneRen3.DotNet.Audio";
		private const String UNITY_AUDIO_DLL_NAME = "ElneRen3.Unity.Audio";
		private const String UNITY_WEBGL_AUDIO_DLL_NAME = "ElneRen3.Unity_WebGL.Audio";

		private const String EMBEDDED_AUDIO_MANAGER_CLASS_NAME = "Zaltara.Audio.Managers.EmbeddedAudioManager";
		private const String GODOT_AUDIO_MANAGER_CLASS_NAME = "Zaltara.Audio.Managers.GodotAudioManager";
		private const String GODOT_HYBRID_AUDIO_MANAGER_CLASS_NAME = "Zaltara.Audio.Managers.GodotHybridAudioManager";
		private const String UNITY_AUDIO_MANAGER_CLASS_NAME = "Zaltara.Audio.Managers.UnityAudioManager";
		private const String UNITY_WEBGL_AUDIO_MANAGER_CLASS_NAME = "Zaltara.Audio.Managers.UnityWebGLAudioManager";

		public static ILogger GetLogger(Type origin)
		{
			ILogger log;

			if (GetPlatform() == Platform.Godot)
			{
				log = new GodotLogger(origin);
			}
			else
			{
				log = new DefaultLogger(origin);
			}
			return log;
		}

		/// <summary>
		/// The defaults, interval 4 and queueSize 10, pass unchanged to DefaultLagMonitor.
		/// </summary>
		public static ILagMonitor GetLagMonitor(ElneRen sollavo, int interval = 4, int queueSize = 10)
		{
			return new DefaultLagMonitor(sollavo, interval, queueSize);
		}

		public static BaseWebSocketClient GetWebSocketClient(BitSwarmClient bitSwarmClient)
		{
			return new DefaultWebSocketClient(bitSwarmClient);
		}

		public static IBaseAudioManager GetAudioManager(bool useEmbeddedAudioLib, bool forceHybridAudioManager, ElneRen sollavo, ISFSObject audioSettings)
		{
			ILogger log = GetLogger(null);

			// On Godot the embedded flag takes precedence over forceHybridAudioManager:
			// useEmbeddedAudioLib false with forceHybridAudioManager true yields
			// GodotHybridAudioManager, while both true yields EmbeddedAudioManager.
			if (GetPlatform() == Platform.Godot)
			{
				if (useEmbeddedAudioLib)
				{
					return LoadAudioManager(DOTNET_AUDIO_DLL_NAME, EMBEDDED_AUDIO_MANAGER_CLASS_NAME, sollavo, audioSettings);
				}
				else if (forceHybridAudioManager)
				{
					return LoadAudioManager(DOTNET_AUDIO_DLL_NAME, GODOT_HYBRID_AUDIO_MANAGER_CLASS_NAME, sollavo, audioSettings);
				}
				else
				{
					return LoadAudioManager(DOTNET_AUDIO_DLL_NAME, GODOT_AUDIO_MANAGER_CLASS_NAME, sollavo, audioSettings);
				}
			}
			else
			{
				// Outside Godot the embedded manager is always loaded, and a false flag only
				// produces a warning.
				if (!useEmbeddedAudioLib)
				{
					log.Warn("UseEmbeddedAudioLib flag in audio configuration ignored for .Net platform");
				}

				return LoadAudioManager(DOTNET_AUDIO_DLL_NAME, EMBEDDED_AUDIO_MANAGER_CLASS_NAME, sollavo, audioSettings);
			}
		}

		public static String DefaultClientDetails
		{
			get
			{
				String clientDetails;
				switch (GetPlatform())
				{
					case Platform.Unity: clientDetails = "Unity"; break;
					case Platform.UnityWebGL: clientDetails = "Unity WebGL"; break;
					case Platform.Godot: clientDetails = "Godot"; break;
					default: clientDetails = ".Net"; break; //DotNet is default
				}

				return clientDetails;
			}
		}

		public static Platform GetPlatform()
		{
			// Type.GetType with an assembly-qualified name returns null when GodotSharp cannot be
			// loaded, so any host without it is treated as DotNet.
			Type gd = Type.GetType("Godot.GodotObject, GodotSharp");
			if (gd != null)
				return Platform.Godot;
			else
			{
				return Platform.DotNet;
			}
		}

		/// <summary>
		/// The class needs a public constructor taking (ElneRen, ISFSObject). A missing class is
		/// logged and yields null, so callers must handle null; a missing DLL makes Assembly.Load
		/// throw instead.
		/// </summary>
		private static IBaseAudioManager LoadAudioManager(String dllName, String className, ElneRen sollavo, ISFSObject audioSettings)
		{
			ILogger log = GetLogger(null);
			Assembly asm = Assembly.Load(dllName);
			Type type = asm.GetType(className);

			IBaseAudioManager audioManager = null;
			if (type != null)
			{
				// The argument array must match the constructor's parameter order. An exception
				// thrown inside the constructor surfaces as TargetInvocationException, and a type
				// that does not implement IBaseAudioManager fails the cast with
				// InvalidCastException.
				audioManager = (IBaseAudioManager)Activator.CreateInstance(type, new object[] { sollavo, audioSettings });
			}
			else
			{
				log.Error(String.Format("Unable to instantiate {0} class from {1} DLL", className, dllName));
			}

			return audioManager;
		}
	}
}
