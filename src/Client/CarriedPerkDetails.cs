/*
 * Shows a carried heroic perk's localised name and description once at Init; nothing refreshes
 * them afterwards, and Close only destroys the panel.
 */
using System;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class CarriedPerkDetails : DetailsContainer
    {
        [SerializeField]
        private UnityEngine.Object title;
        [SerializeField]
        private UnityEngine.Object description;

        private UpgradeToTMPro _title
        {
            get
            {
                return new UpgradeToTMPro(this.title);
            }
        }

        private UpgradeToTMPro _description
        {
            get
            {
                return new UpgradeToTMPro(this.description);
            }
        }

        private HeroicPerkClient heroicPerk = null;

        public override void Init(GameObject go)
        {
            this.heroicPerk = go.GetComponent<HeroicPerkClient>();

            if (this.heroicPerk != null)
            {
                this.UpdateUI();
            }
        }

        private void UpdateUI()
        {
            if (this.heroicPerk != null)
            {
                // The localised name suffix is turned into a standalone title: a leading comma,
                // then a leading space, is skipped and the first remaining letter is uppercased.
                var name = LocaManager.Get(this.heroicPerk.NameSuffix);
                // Names shorter than three characters are left alone; this also keeps idx, at most
                // 2, inside the string.
                if (name.Length >= 3)
                {
                    int idx = 0;
                    if (name[idx] == ',')
                    {
                        ++idx;
                    }
                    if (name[idx] == ' ')
                    {
                        ++idx;
                    }
                    char c = name[idx];
                    char nc = Char.ToUpper(c);
                    // Example: ", of fire" skips to 'o' and becomes "Of fire"; " Storm" already
                    // starts uppercase, so only the leading space is cut, giving "Storm".
                    if (c != nc)
                    {
                        name = nc + name.Substring(idx + 1);
                    }
                    else 
                    if (idx > 0)
                    {
                        name = name.Substring(idx);
                    }
                }
                this._title.s_text(name);
                this._description.s_text(this.heroicPerk.GetDescription());
            }
        }

        public override void Close()
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
