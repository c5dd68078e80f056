using System;
using System.Collections.Generic;
using System.IO;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// Jobs of the client that run without a screen: translations from a language file, the
	/// hotkey file, settings applied and shown in the options, a ring menu's close button, a
	/// unit's props, the animator wrapper, a synched value reaching a client component and the
	/// sector border test.
	/// </summary>
	public class ClientTests : IDisposable
	{
		private readonly List<string> files = new List<string>();

		private string WriteFile(string path, params string[] lines)
		{
			var dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllLines(path, lines);
			files.Add(path);
			return path;
		}

		public void Dispose()
		{
			foreach (var f in files)
				File.Delete(f);
		}

		[Fact]
		public void LocaManagerFormatsEntryFromLanguageFile()
		{
			WriteFile(Path.Combine(LocaManager.FolderPath, "tt.txt"),
				"# test language",
				"floating_gold\t+{Amount} gold",
				"ui_menu_ok\tOkay\\nthen\t3\tintro, tutorial");
			LocaManager.SetLanguage("tt");

			Assert.Equal("+5 gold", LocaManager.GetDirect(Loca.floating_gold, "Amount", "5"));
			Assert.Equal("Okay\nthen", LocaManager.Get(Loca.ui_menu_ok));
			Assert.Equal(3, LocaManager.GetVoice(Loca.ui_menu_ok));
			Assert.True(LocaManager.HasTag(Loca.ui_menu_ok.id, "tutorial"));
			Assert.False(LocaManager.HasTag(Loca.ui_menu_ok.id, "outro"));
			// A key the file does not translate shows the key; a parameter nobody gives keeps its placeholder.
			Assert.Equal("floating_mana", LocaManager.Get(Loca.floating_mana));
			Assert.Equal("+{Amount} gold", LocaManager.GetDirect(Loca.floating_gold, "Other", "5"));
		}

		[Fact]
		public void HotkeyManagerReadsKeyFile()
		{
			var path = WriteFile("client-tests-keys.txt",
				"Pause=Space",
				"Group=1=Alpha1",
				"no separator",
				"QuickSave=NotAKey");
			var mapping = new Dictionary<string, KeyCode> { { "QuickSave", KeyCode.F5 } };

			HotkeyManager.LoadKeyMapping(path, mapping);

			Assert.Equal(KeyCode.Space, mapping["Pause"]);
			Assert.Equal(KeyCode.Alpha1, mapping["Group=1"]);
			// A key that does not parse leaves the earlier binding.
			Assert.Equal(KeyCode.F5, mapping["QuickSave"]);
			Assert.Equal(3, mapping.Count);
		}

		[Fact]
		public void SettingAppliedOnAFreshProfileIsKept()
		{
			var profile = Path.Combine(Path.GetTempPath(), "seltalia-profile-" + Guid.NewGuid().ToString("N"));
			var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profile);
			Config.ReloadConfig();
			var go = new GameObject("sound options");
			try
			{
				var tab = go.AddComponent<OptionsTabSound>();
				tab.subtitlesToggle = go.AddComponent<UnityEngine.UI.Toggle>();
				tab.subtitlesToggle.isOn = false;
				tab.EvilUpdate();
				// Apply writes the settings and reads them back.
				tab.Apply();

				Assert.False(Config.Subtitles);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
				Config.ReloadConfig();
				if (Directory.Exists(profile))
					Directory.Delete(profile, true);
			}
		}

		[Fact]
		public void SoundOptionsShowStoredLaughter()
		{
			var oldLaughter = Config.EvilLaughter;
			var go = new GameObject("sound options");
			try
			{
				go.AddComponent<EvilLaughterManager>().laughters = new EvilLaughterManager.LaughterEntry[4];
				var tab = go.AddComponent<OptionsTabSound>();
				tab.evilLaughterSlider = go.AddComponent<UnityEngine.UI.Slider>();
				tab.evilLaughterSlider.wholeNumbers = true;
				Config.EvilLaughter = 3;

				tab.Reload();

				Assert.Equal(3f, tab.evilLaughterSlider.value);
				Assert.False(tab.HasChanges);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
				Config.EvilLaughter = oldLaughter;
			}
		}

		[Fact]
		public void CloseButtonClosesRingMenuOnClick()
		{
			var go = new GameObject("ring menu");
			try
			{
				var menu = go.AddComponent<RingMenu>();
				var button = new GameObject("button").AddComponent<ActionButton>();
				button.transform.SetParent(go.transform, false);
				// The menu's buttons as the scene holds them.
				((List<ActionButton>)typeof(RingMenu).GetField("buttons", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menu)).Add(button);
				var close = go.AddComponent<CloseRingMenu>();
				close.menu = menu;
				var left = new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Left);

				// A click: press, release, then the click itself.
				close.OnMouseButtonDown(left);
				close.OnMouseButtonUp(left);
				close.OnClick();
				UnityEngine.StandIn.Engine.RunFrame();

				Assert.True(button == null);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		[Fact]
		public void PlainPropsManagerShowsOneGroup()
		{
			var go = new GameObject("imp");
			try
			{
				var weapon = new GameObject("weapon");
				weapon.transform.SetParent(go.transform, false);
				var pickAxe = new GameObject("pick axe");
				pickAxe.transform.SetParent(go.transform, false);
				var props = go.AddComponent<AnimationPropsManager>();
				props.allProps = new[] {
					new AnimationPropsManager.Entry { propEn = AnimationPropsEn.Weapon, prop = weapon.transform },
					new AnimationPropsManager.Entry { propEn = AnimationPropsEn.PickAxe, prop = pickAxe.transform },
				};
				UnityEngine.StandIn.Engine.RunFrame();
				Assert.True(weapon.activeSelf);
				Assert.False(pickAxe.activeSelf);

				props.SetProps(AnimationPropsEn.PickAxe);

				Assert.False(weapon.activeSelf);
				Assert.True(pickAxe.activeSelf);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		[Fact]
		public void MecanimWithoutAnimatorIgnoresWrites()
		{
			var go = new GameObject("no animator");
			try
			{
				var mecanim = ScriptableObject.CreateInstance<MecanimInterface>();
				mecanim.Init(go);

				// Without an animator every write returns early.
				mecanim.SetTrigger(MecanimParameter.attack);
				mecanim.Set(MecanimParameter.random, 0.5f);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		/// <summary>The server's synch message for one value: the synch id, then the value.</summary>
		private static byte[] SynchMessage(ushort synchId, float value)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			Factory<ushort>.Instance.SerializeComplete(synchId, writer);
			Factory<float>.Instance.SerializeComplete(value, writer);
			writer.Flush();
			return stream.ToArray();
		}

		[Fact]
		public void SynchedValueFromServerReachesClientComponent()
		{
			const int entityId = 4711;
			const ushort healthId = 51862; // CombatClient.Health, the server's Combat health
			RemotesClient.InitClient();
			var nom = NOMClient.Instance ?? new NOMClient();
			try
			{
				var go = new GameObject("synched unit");
				go.AddComponent<EntityReference>();
				var combat = go.AddComponent<CombatClient>();
				int changes = 0;
				combat.OnHealthChanged += () => changes++;
				nom.SetClientGameObject(entityId, go);

				// The entity's values arrive with it; the component registering then takes them.
				nom.ReceiveSynchDataMessage(entityId, SynchMessage(healthId, 42.5f));
				nom.RegisterSynchFrom(entityId, combat, new List<Pair<SynchInfoClient, object>>());
				Assert.Equal(42.5f, combat.Health);
				Assert.True(nom.HasSynchItem(entityId, healthId));

				// A later change on the server reaches the registered component.
				changes = 0;
				nom.ReceiveSynchDataMessage(entityId, SynchMessage(healthId, 30f));
				nom.CallSynchItemCallbacks();
				nom.UpdatePendingSynchFroms();
				nom.CallOnAfterPropertySynch();
				Assert.Equal(30f, combat.Health);
				Assert.Equal(1, changes);

				// In a batched message a record of an entity the client does not know is read past.
				var batch = new MemoryStream();
				var writer = new BinaryWriter(batch);
				foreach (var id in new[] { entityId + 1, entityId })
				{
					Factory<int>.Instance.SerializeComplete(id, writer);
					Factory<ushort>.Instance.SerializeComplete((ushort)1, writer);
					writer.Write(SynchMessage(healthId, id == entityId ? 20f : 8.25f));
				}
				writer.Flush();
				nom.ReceiveSynchDataMessage(0, batch.ToArray());
				Assert.Equal(20f, combat.Health);
			}
			finally
			{
				nom.Dispose();
			}
		}

		[Fact]
		public void ClientSectorTellsInsideFromOutside()
		{
			var border = new Polygon(new List<Pos> { new Pos(0, 0), new Pos(10, 0), new Pos(10, 10), new Pos(0, 10) });
			// A smaller sector sits in the middle: its ground is a hole in this one.
			border.AddHole(new List<Pos> { new Pos(4, 4), new Pos(6, 4), new Pos(6, 6), new Pos(4, 6) });
			var sector = new ClientSector(border);

			Assert.True(sector.SLOW_IsPointInside(new Pos(2, 8)));
			Assert.False(sector.SLOW_IsPointInside(new Pos(15, 5)));
			Assert.False(sector.SLOW_IsPointInside(new Pos(5, -1)));
			// The hole belongs to the inner sector, though it lies inside this one's border.
			Assert.False(sector.SLOW_IsPointInside(new Pos(5, 5)));
			Assert.False(sector.SLOW_IsPointOwnedBy(new Pos(5, 5), true));
			Assert.True(sector.SLOW_IsPointInsideBorder(new Pos(5, 5)));
			// Centre and area are the border's; the lookup prefers the smaller of overlapping sectors.
			Assert.Equal(new Pos(5, 5), sector.center);
			Assert.Equal(100f, sector.area);
		}
	}

	/// <summary>
	/// The client's session start, in a fresh working folder: the own server reads its scene list
	/// from Assets\Resources there.
	/// </summary>
	public class ClientSessionTests
	{
		[Fact]
		public void StartSingleplayerConnectsAndLobbyListsLocalPlayer()
		{
			var workDir = Path.Combine(Path.GetTempPath(), "seltalia-client-" + Guid.NewGuid().ToString("N"));
			var oldDir = Environment.CurrentDirectory;
			Directory.CreateDirectory(Path.Combine(workDir, "Assets\\Resources"));
			var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.CurrentDirectory = workDir;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", workDir);
			// As FirstScene does first: the settings (the game server's port among them) are read.
			Config.ReloadConfig();
			var loader = new GameObject("LoadingManager");
			try
			{
				Assert.True(UtilsClient.StartSingleplayer());
				var client = NetworkClient.Instance;
				Assert.True(client.WaitForConnection(10));

				// LoadingManager updates the own server and the client each frame; the server then
				// sends the lobby's slots, which the lobby lists.
				loader.AddComponent<LoadingManager>();
				for (int i = 0; i < 5000 && client.GetPlayerSlot(client.LocalPlayerUniqueID).UniqueID == 0; i++)
				{
					UnityEngine.StandIn.Engine.RunFrame();
					System.Threading.Thread.Sleep(1);
				}
				Assert.NotEqual(0UL, client.LocalPlayerUniqueID);
				Assert.Contains(client.PlayerSlots, p => p.UniqueID == client.LocalPlayerUniqueID);
			}
			finally
			{
				UtilsClient.CleanupNetwork();
				UtilsClient.StopServer();
				UnityEngine.Object.DestroyImmediate(loader);
				Environment.CurrentDirectory = oldDir;
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
				Directory.Delete(workDir, true);
			}
		}
	}
}
