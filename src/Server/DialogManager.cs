/*
 * Logs played dialog lines in a synced list and raises a tutorial notification when a line's id
 * belongs to a configured tutorial panel. Play sends the line to RDialogs, appends it, marks the
 * list dirty and checks the tutorials. OnlyWriteLogIfNotPresent and AddTutorialLine write to the
 * log without playing anything, while Play3D plays without logging.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using static Seltalia.Shared.Loca;
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class DialogManager : ManagerComponent<DialogManager>
	{
		[Hidden, Persist, Synch]
		List<DialogManagerEntry> entries = new List<DialogManagerEntry>();

		[Persist, LabelFrom("TutorialPanel")]
		List<ShowTutorial> showTutorial = new List<ShowTutorial>();

		public struct ShowTutorial
		{
			public string tutorialPanel;
			public List<Entry> locas;
		}

		public void Play(Entry text, bool cancelAlreadyPlaying)
		{
			RDialogs.Play(null, text, cancelAlreadyPlaying);

			entries.Add(new DialogManagerEntry { text = text });
			Dirty_DialogManager.Entries(this, entries);
			
			ShowTutorialIfNeeded(text);
		}

		void ShowTutorialIfNeeded(Entry text)
		{
			foreach (var it in showTutorial)
			{
				if (it.locas != null)
					foreach (var it2 in it.locas)
					{
						// Only the first panel whose list contains the id is notified. The return
						// also happens when no single-player NotificationManager exists, so later
						// panels are never checked.
						if (it2.id == text.id)
						{
							var notificationManager = NotificationManager.GetInstance(OwnerEn.SinglePlayer, false);

							if (notificationManager != null)
							{
								notificationManager.NotifyIfNotAlreadyPresent(NotificationType.NewTutorialAvailable, it.tutorialPanel);
							}

							return;
						}
					}
			}
		}

		public void Play3D(Entity entity, Entry text)
		{
			RDialogs.Play3D(entity, text);
		}

		public void OnlyWriteLogIfNotPresent(Entry text)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				var entry = entries[i];

				// Matches on id alone, so a line already logged by Play is not written a second
				// time.
				if (entry.text.id == text.id)
				{
					return;
				}
			}

			entries.Add(new DialogManagerEntry { text = text });
			Dirty_DialogManager.Entries(this, entries);
		}

		public void AddTutorialLine(string message)
		{
			// The id is the message plus "_title", so "Digging" is logged as "Digging_title" with
			// isTutorial set.
			DialogManagerEntry tutorialEntry = new DialogManagerEntry { text = new Seltalia.Shared.Loca.Entry { id = message + "_title" }, isTutorial = true };

			entries.Add(tutorialEntry);
			Dirty_DialogManager.Entries(this, entries);
		}
	}
}
