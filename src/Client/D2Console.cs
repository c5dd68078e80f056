/*
 * Draws an in-game C# console with IMGUI; F1 shows or hides it. Typed input goes either to the
 * server evaluator or to ConsoleClient. OnGUI mostly reads keys and sets flags, and Update does
 * the work: it moves queued lines into the history, runs input, requests completions, recalls
 * history and toggles. Lines from AddMessage, server RPCs and ConsoleClient wait in toAdd until
 * Update. Static RPC targets reach the live component through instance. Typed lines are kept
 * newest-first in memory and appended to a history file. Opening the console pauses time locally
 * and on the server.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SageInternal;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Seltalia.Client
{
	public class D2Console : MonoBehaviour
	{
		public enum MessageType
		{
			Info,
			Result,
			Warning,
			Completions
		}

		/// <summary>
		/// One displayed line. AddMessage splits text on newlines, so no item contains one.
		/// </summary>
		private struct MyHistoryItem
		{
			public readonly string Text;
			public readonly MessageType Type;

			public MyHistoryItem(string text, MessageType type)
			{
				Text = text;
				Type = type;
			}
		}

		/// <summary>
		/// Created lazily on the first OnGUI and disposed in OnDisable. Dispose destroys the two
		/// background textures.
		/// </summary>
		private class Styles : IDisposable
		{
			public GUIStyle bgStyleServer;
			public GUIStyle bgStyleClient;
			public GUIStyle error;
			public GUIStyle message;
			public GUIStyle result;
			public GUIStyle completions;
			public GUIStyle edit;
			public float lineHeight;

			public Styles()
			{
				bgStyleServer = new GUIStyle();
				bgStyleServer.normal.background = new Texture2D(1, 1);
				bgStyleServer.normal.background.SetPixel(1, 1, new Color(0.7f,0.5f,0.5f, 0.5f));
				bgStyleServer.normal.background.Apply();
				bgStyleClient = new GUIStyle();
				bgStyleClient.normal.background = new Texture2D(1, 1);
				bgStyleClient.normal.background.SetPixel(1, 1, new Color(0.5f, 0.7f, 0.5f, 0.5f));
				bgStyleClient.normal.background.Apply();

				error = new GUIStyle();
				error.normal.textColor = Color.red;
				message = new GUIStyle();
				message.normal.textColor = Color.gray;
				result = new GUIStyle();
				result.normal.textColor = Color.white;
				completions = new GUIStyle();
				completions.normal.textColor = new Color(0.6f,0.6f,1f);
				edit = new GUIStyle();
				edit.normal.background = new Texture2D(1, 1);
				edit.normal.background.SetPixel(1, 1, new Color(0,0,0,1f));
				edit.normal.background.Apply();
				edit.normal.textColor = Color.white;
				// The height of an empty label in the default style. bottom, PageUp and PageDown
				// use it as the scroll step.
				lineHeight = new GUIStyle().CalcSize(new GUIContent(string.Empty)).y;
			}

			public void Dispose()
			{
				DestroyImmediate(bgStyleServer.normal.background);
				DestroyImmediate(bgStyleClient.normal.background);
			}
		}

		private Vector2 m_scrollPosition;
		private List<MyHistoryItem> m_messageHistory = new List<MyHistoryItem>();
		/// <summary>
		/// Lines waiting to be shown. Update moves them into m_messageHistory in one place, so
		/// OnGUI never iterates a list that is being added to.
		/// </summary>
		private List<MyHistoryItem> toAdd = new List<MyHistoryItem>(); 
		private List<string> m_inputHistory = new List<string>();
		private string m_input = string.Empty;
		private bool m_postInput;
		private string[] m_commandCompletionAlternatives;
		private bool m_performCommandCompletion;
		private bool m_positionCursorAtEnd;
		/// <summary>
		/// -1 means no history is being browsed. 0 is the newest entry, because m_inputHistory is
		/// newest-first.
		/// </summary>
		private int m_inputHistoryScrollIndex = -1;
		private bool m_performInputHistoryScroll;
		private bool m_toggleActive;
		private bool m_active;
		/// <summary>
		/// True means server mode, drawn with a red background; false sends input to ConsoleClient.
		/// </summary>
		private bool useServer = true;

		public static D2Console instance;
		private Styles styles;

		private void OnEnable()
		{
			instance = this;

			if (File.Exists(Utils.GetDungeons2Path() + "/console_history.txt"))
			{
				// The file grows oldest-first, so reversing it gives the newest-first order that
				// AddHistory keeps by inserting at 0.
				m_inputHistory = File.ReadAllLines(Utils.GetDungeons2Path() + "/console_history.txt")
					            .Reverse().ToList();
			}
			if (File.Exists(Utils.GetDungeons2Path() + "/console_include_server.cs"))
			{
				// The optional startup script for the server is sent with the position under the
				// mouse, the same as typed server commands.
				RConsoleServer.Run(File.ReadAllText(Utils.GetDungeons2Path() + "/console_include_server.cs"), Picking.instance.positionWalkHeightUnderMouse.ToPos());
			}
			if (File.Exists(Utils.GetDungeons2Path() + "/console_include_client.cs"))
			{
				ConsoleClient.Run(File.ReadAllText(Utils.GetDungeons2Path() + "/console_include_client.cs"));
			}

			// The history lives on the component, so re-enabling the console does not repeat the
			// welcome text.
			if (m_messageHistory.Count == 0)
			{
				AddMessage(MessageType.Info, string.Empty);
				AddMessage(MessageType.Info, "Welcome to your friendly neighbourhood C# console.");
				AddMessage(MessageType.Info, "Red background is 'server mode', green background is 'client mode'");
				AddMessage(MessageType.Info, "Press Shift-Tab to switch between modes and Tab for code completion.");
			}
		}

		private void OnDisable()
		{
			if (styles != null)
			{
				styles.Dispose();
				styles = null;
			}
			if (instance == this)
			{
				instance = null;
			}
		}

		/// <summary>
		/// Reply lines from the server arrive here. type is cast back to MessageType, so 2 is
		/// Warning. Lines that arrive while no instance exists are dropped.
		/// </summary>
		[RPCTarget(SpecialRPC.DebugConsoleServerReply)]
		public static void MessageFromServer(string message, int type)
		{
			if (instance != null)
			{
				instance.AddMessage((MessageType) type, message);
			}
		}

		[RPCTarget(SpecialRPC.DebugConsoleServerCompletionsReply, true)]
		public static void ReportCompletions(string [] completions)
		{
			instance.DoReportCompletions(completions);
		}

		/// <summary>
		/// A single alternative replaces the input. Several alternatives are listed, and the input
		/// becomes their longest common prefix: "Debug.Log" and "Debug.LogError" leave "Debug.Log".
		/// An empty array only clears the stored alternatives.
		/// </summary>
		private void DoReportCompletions(string [] completions)
		{
			m_commandCompletionAlternatives = completions;
			if (m_commandCompletionAlternatives.Length == 1)
			{
				m_input = m_commandCompletionAlternatives[0];
				m_positionCursorAtEnd = true;
			}
			else if (m_commandCompletionAlternatives.Length > 1)
			{
				foreach (string s in m_commandCompletionAlternatives)
				{
					AddMessage(D2Console.MessageType.Completions, "   " + s);
				}
				AddMessage(D2Console.MessageType.Info, string.Empty);
				bottom();
				m_input = commonPrefix(m_commandCompletionAlternatives);
				m_positionCursorAtEnd = true;
			}
		}

		public void AddMessage(MessageType msgType, string message)
		{
			// A trailing newline, as in the "{0}\n" text from ConsoleClient, adds a trailing empty
			// line.
			var parts = message.Split('\n');
			foreach (string part in parts)
			{
				toAdd.Add(new MyHistoryItem(part, msgType));
			}
		}

		private void Update()
		{
			bool added = toAdd.Count > 0;
			m_messageHistory.AddRange(toAdd);
			toAdd.Clear();
			if (added)
			{
				bottom();
			}

			if (m_postInput)
			{
				// The trimmed input is echoed into the history directly, without going through
				// toAdd. Empty input is echoed but not run or saved. A missing ';' is appended, so
				// "1+1" runs as "1+1;", while the saved history keeps the untrimmed text without
				// it.
				string s = m_input.Trim();
				m_messageHistory.Add(new MyHistoryItem(s, MessageType.Info));
				if (s.Length > 0)
				{
					if (!s.EndsWith(";"))
					{
						s += ";";
					}
					AddHistory();
					Run(s);
				}
				m_inputHistoryScrollIndex = -1;
				bottom();
				m_input = string.Empty;
				m_postInput = false;
			}

			// The completion request goes to the current mode's evaluator. Answers arrive later
			// through ReportCompletions.
			if (m_performCommandCompletion)
			{
				string s = m_input.Trim();
				if (s.Length > 0)
				{
					if (useServer)
					{
						RConsoleServer.GetCompletions(s);
					}
					else
					{
						ConsoleClient.GetCompletions(s);
					}
				}
				m_performCommandCompletion = false;
				m_positionCursorAtEnd = true;
			}

			if (m_performInputHistoryScroll)
			{
				// OnGUI has already moved the index. Here the input is replaced, and -1 restores
				// an empty line.
				if (m_inputHistoryScrollIndex == -1)
				{
					m_input = string.Empty;
				}
				else
				{
					m_input = m_inputHistory[m_inputHistoryScrollIndex];
				}
				m_performInputHistoryScroll = false;
				m_positionCursorAtEnd = true;
			}

			if (m_toggleActive)
			{
				// Toggle clears m_toggleActive itself.
				this.Toggle();
			}
		}

		private void Run(string s)
		{
			if (useServer)
			{
				RConsoleServer.Run(s, Picking.instance.positionWalkHeightUnderMouse.ToPos());
				// In server mode, the camera input mode, if there is one, is also stepped once
				// after the command is sent.
				CameraInputMode cim = EvilInputManager.instance.Get<CameraInputMode>();
				if (cim != null)
				{
					cim.Step();
				}
			}
			else
			{
				ConsoleClient.Run(s);
			}
		}

		private void AddHistory()
		{
			m_inputHistory.Insert(0, m_input);
			// The directory is created first so the append also works the first time.
			Directory.CreateDirectory(Utils.GetDungeons2Path());
			File.AppendAllText(Utils.GetDungeons2Path() + "/console_history.txt", m_input + "\n");
		}

		public void Toggle()
		{
			m_active = !m_active;
			m_toggleActive = false;
			// An open console sets the time scale to 0, and closing it restores 1. The same speed
			// is sent to the server.
			Time.timeScale = (!m_active ? 1f : 0f);
			RNetworkServer.SetServerSpeed(Time.timeScale);
		}

		private void bottom()
		{
			if (styles == null)
			{
				return;
			}
			// Setting the offset one line past the whole history scrolls to the end. Nothing
			// happens before the styles exist.
			m_scrollPosition.y = (m_messageHistory.Count + 1) * styles.lineHeight;
		}

		private void OnGUI()
		{
			if (UnityEngine.Event.current == null)
			{
				return;
			}

			if (styles == null)
			{
				styles = new Styles();
			}

			// F1 is checked before the active test so the hidden console can still be opened. The
			// toggle itself waits for Update.
			if (UnityEngine.Event.current.type == EventType.KeyDown &&
			    UnityEngine.Event.current.keyCode == KeyCode.F1)
			{
				m_toggleActive = true;
			}

			if (!m_active)
			{
				return;
			}

			if (UnityEngine.Event.current.type == EventType.KeyDown)
			{
				if (UnityEngine.Event.current.keyCode == KeyCode.Return)
				{
					m_postInput = true;
				}
				if (UnityEngine.Event.current.keyCode == KeyCode.PageUp)
				{
					m_scrollPosition.y -= styles.lineHeight;
				}
				if (UnityEngine.Event.current.keyCode == KeyCode.PageDown)
				{
					m_scrollPosition.y += styles.lineHeight;
				}
				if (UnityEngine.Event.current.keyCode == KeyCode.Tab)
				{
					if (UnityEngine.Event.current.shift)
					{
						useServer = !useServer;
						AddMessage(MessageType.Info, "Switching to " + (useServer ? "Server" : "Client"));
					}
					else
					{
						m_performCommandCompletion = true;
					}
				}
				else if (UnityEngine.Event.current.keyCode != KeyCode.None 
					&& UnityEngine.Event.current.keyCode != KeyCode.PageUp 
					&& UnityEngine.Event.current.keyCode != KeyCode.PageDown)
				{
					m_commandCompletionAlternatives = null;
					m_performCommandCompletion = false;
				}
				// Up moves to older entries, no further than Count-1. Down moves back toward -1,
				// the empty line.
				if (UnityEngine.Event.current.keyCode == KeyCode.UpArrow && m_inputHistoryScrollIndex < m_inputHistory.Count - 1)
				{
					m_inputHistoryScrollIndex++;
					m_performInputHistoryScroll = true;
				}
				if (UnityEngine.Event.current.keyCode == KeyCode.DownArrow && m_inputHistoryScrollIndex > -1)
				{
					m_inputHistoryScrollIndex--;
					m_performInputHistoryScroll = true;
				}
			}

			// The console covers the top half of the screen with 10-pixel margins. Its background
			// colour shows the current mode.
			GUILayout.BeginArea(new Rect(10f, 10f, (float)Screen.width - 20f, (float)(Screen.height / 2 - 10)),
			                    (useServer ? styles.bgStyleServer : styles.bgStyleClient));
			m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, false, false, new GUILayoutOption[0]);
			for (int i = 0; i < m_messageHistory.Count; i++)
			{
				string text = m_messageHistory[i].Text;
				GUIStyle style = styles.message;
				switch (m_messageHistory[i].Type)
				{
					case MessageType.Info:
						style = styles.message;
						break;
					case MessageType.Result:
						style = styles.result;
						break;
					case MessageType.Warning:
						style = styles.error;
						break;
					case MessageType.Completions:
						style = styles.completions;
						break;
				}
				GUILayout.Label(text, style, new GUILayoutOption[0]);
			}
			GUILayout.EndScrollView();
			// Naming the field and focusing it every frame keeps keyboard input in the edit line.
			GUI.SetNextControlName("te");
			m_input = GUILayout.TextField(m_input, styles.edit, new GUILayoutOption[0]);
			GUI.FocusControl("te");
			if (m_positionCursorAtEnd)
			{
				// After a completion or history recall, the focused field's TextEditor puts the
				// cursor at the end and clears any selection.
				var te = (TextEditor) GUIUtility.GetStateObject(typeof (TextEditor), GUIUtility.keyboardControl);
				if (te != null && m_input.Length > 0)
				{
					te.cursorIndex = m_input.Length;
					te.selectIndex = te.cursorIndex;
				}
				m_positionCursorAtEnd = false;
			}
			GUILayout.EndArea();
		}

		/// <summary>
		/// Counts equal leading characters: "abc" and "abd" give 2.
		/// </summary>
		private static int matchingFirstChars(string a, string b)
		{
			int i = 0;
			while (i < a.Length && i < b.Length && a[i] == b[i])
			{
				i++;
			}
			return i;
		}

		/// <summary>
		/// Takes the shortest shared prefix between the first string and each of the others. An
		/// empty array gives "".
		/// </summary>
		private static string commonPrefix(string[] commands)
		{
			if (commands.Length == 0)
			{
				return string.Empty;
			}
			string first = commands[0];
			int addedPrefix = first.Length;
			for (int i = 1; i < commands.Length; i++)
			{
				addedPrefix = Mathf.Min(addedPrefix, matchingFirstChars(first, commands[i]));
			}
			return first.Substring(0, addedPrefix);
		}
	}
}
