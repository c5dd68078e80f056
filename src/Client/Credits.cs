/*
 * Credits screen that reads the "credits" text resource and turns it into lines. Each line becomes
 * a clone of a hidden text template, stacked top to bottom inside targetTransform. Every frame the
 * content scrolls up by scrollSpeed per real-time second. When it has scrolled fully past the
 * mask, the outro variant returns to the main menu. Otherwise the credits are rebuilt, so the
 * shuffled groups come out in a new order.
 */
namespace Seltalia.Client
{
	public class Credits : FullScreenMenu
	{
		[UnityEngine.SerializeField]
		private UnityEngine.Object text;
		[UnityEngine.SerializeField]
		private UnityEngine.RectTransform mask;
		[UnityEngine.SerializeField]
		private UnityEngine.RectTransform targetTransform;
		[UnityEngine.SerializeField]
		private int bigHeaderSize = 50;
		[UnityEngine.SerializeField]
		private int smallHeaderSize = 40;
		[UnityEngine.SerializeField]
		private int normalTextSize = 30;
		[UnityEngine.SerializeField]
		private float scrollSpeed = 1.0f;
		[UnityEngine.SerializeField]
		private bool outro;
		private float lastTime;
		
		private UpgradeToTMPro _text
		{
			get
			{
				return new UpgradeToTMPro(this.text);
			}
		}
		
		protected override void EvilStart()
		{
			base.EvilStart();
			if (this.text != null)
			{
				UpgradeToTMPro tmp;
				tmp = this._text;
				// The template is hidden so that only its clones appear.
				tmp.gameObject.SetActive(false);
			}
			this.Reload();
			// Set after Reload so that build time is not added to the first scroll step.
			this.lastTime = UnityEngine.Time.realtimeSinceStartup;
		}
		
		/// <summary>
		/// Lines between a pair of "###" lines form a block. In a block, "##" starts an area and
		/// the following single-"#" lines are its names; other lines there are dropped. Areas are
		/// shuffled, and names within each area. Outside blocks, lines pass through unchanged
		/// except those containing one fixed string. For example,
		/// "###","##Art","#A","#B","###","End" gives "*Art*", A and B in random order, "", "End",
		/// "".
		/// </summary>
		public System.Collections.Generic.List<string> GetCredits(string[] lines)
		{
			var result = new System.Collections.Generic.List<string>();
			for (var l = 0; l < lines.Length; l++)
			{
				if (lines[l].StartsWith("###"))
				{
					var sections = new System.Collections.Generic.List<Credits.Area>();
					++l;
					for (; l < lines.Length; l++)
					{
						// The "###" test must come before the "##" test, because "###" also starts
						// with "##".
						if (lines[l].StartsWith("###"))
						{
							break;
						}
						if (lines[l].StartsWith("##"))
						{
							var section = new Credits.Area(global::Utils.StripStart(lines[l], "##"));
							sections.Add(section);
							++l;
							for (; l < lines.Length; l++)
							{
								if (lines[l].StartsWith("#") && (lines[l].StartsWith("##") == false))
								{
									section.Add(global::Utils.StripStart(lines[l], "#"));
								}
								else
								{
									// Steps back so the enclosing loop's increment lands on the
									// line that ended the name list again.
									l--;
									break;
								}
							}
						}
					}
					global::RandomUtil.RandomizeList(sections);
					for (var i = 0; i < sections.Count; i++)
					{
						result.AddRange(sections[i].GetCredits());
					}
				}
				else
				{
					if (lines[l].Contains("Morgan Fielding"))
					{
						continue;
					}
					result.Add(lines[l]);
				}
			}
			result.Add(string.Empty);
			return result;
		}
		
		private void Reload()
		{
			TransformExtensions.DestroyChildren(this.targetTransform);
			var allHeight = 0.0f;
			var creditsRaw = UnityEngine.Resources.Load<UnityEngine.TextAsset>("credits");
			if ((this.text != null) && (creditsRaw != null))
			{
				var credits = this.GetCredits(creditsRaw.text.Split('\n'));
				for (var i = 0; i < credits.Count; i++)
				{
					var content = credits[i];
					UpgradeToTMPro tmp;
					UpgradeToTMPro tmpClone;
					tmp = this._text;
					tmpClone = UpgradeToTMPro.FromGameObject(UnityEngine.Object.Instantiate<UnityEngine.GameObject>(tmp.gameObject));
					tmpClone.rectTransform.SetParent(this.targetTransform, false);
					tmpClone.rectTransform.anchoredPosition = new UnityEngine.Vector2(0.0f, -allHeight);
					// "**" is tested before "*" because a "**" line also starts with "*". Both
					// header forms lose their surrounding asterisks.
					if (content.StartsWith("**"))
					{
						tmpClone.s_fontSize(this.bigHeaderSize);
						content = content.Trim().Trim('*');
					}
					else if (content.StartsWith("*"))
					{
						tmpClone.s_fontSize(this.smallHeaderSize);
						content = content.Trim().Trim('*');
					}
					else
					{
						tmpClone.s_fontSize(this.normalTextSize);
						content = content.Trim();
					}
					tmpClone.s_text(content);
					tmpClone.gameObject.SetActive(true);
					// Each clone is placed below the previous one by the running total of
					// preferred heights. The total then becomes the content height.
					allHeight += tmpClone.preferredHeight;
				}
				this.targetTransform.sizeDelta = new UnityEngine.Vector2(this._text.rectTransform.sizeDelta.x, allHeight);
			}
		}
		
		public override void EvilUpdate()
		{
			base.EvilUpdate();
			// Moves up scrollSpeed units per real-time second, using real time so a paused
			// timescale does not stop the credits.
			var newPos = this.targetTransform.anchoredPosition + (this.scrollSpeed * (UnityEngine.Vector2.up * ((UnityEngine.Time.realtimeSinceStartup) - this.lastTime)));
			this.lastTime = UnityEngine.Time.realtimeSinceStartup;
			// Resets once the content has fully left the mask. With content height 2000 and mask
			// height 600, that is when y passes 2600.
			if (newPos.y > (this.targetTransform.sizeDelta.y + (this.mask != null ? this.mask.sizeDelta.y : 0)))
			{
				newPos.y = 0;
				this.OnAfterFinished();
			}
			this.targetTransform.anchoredPosition = newPos;
		}
		
		public override InputResult HandleKeyDown(UnityEngine.KeyCode key)
		{
			if (key == UnityEngine.KeyCode.Escape)
			{
				if (this.outro)
				{
					this.BackToMainMenu();
					return InputResult.Completed;
				}
				else
				{
					return base.HandleKeyDown(key);
				}
			}
			// Keys other than Escape are reported as unhandled.
			return InputResult.Nothing;
		}
		
		private void OnAfterFinished()
		{
			if (this.outro)
			{
				this.BackToMainMenu();
			}
			else
			{
				this.Reload();
			}
		}

        [System.Serializable]
		private struct Area
		{
			[UnityEngine.SerializeField]
			private string area;
			[UnityEngine.SerializeField]
			private System.Collections.Generic.List<string> names;
			
			public Area(string area) : this()
			{
				this.area = area;
				this.names = new System.Collections.Generic.List<string>();
			}
			
			public void Add(string name)
			{
				this.names.Add(name);
			}
			
			public System.Collections.Generic.List<string> GetCredits()
			{
				var result = new System.Collections.Generic.List<string>();
				// The area title is wrapped in single asterisks so Reload shows it at the small
				// header size.
				result.Add("*" + this.area + "*");
				global::RandomUtil.RandomizeList(this.names);
				for (var i = 0; i < names.Count; i++)
				{
					result.Add(this.names[i]);
				}
				result.Add(string.Empty);
				return result;
			}
		}
    }
}
