/*
 * Fills a tooltip from four fixed localization entries given at construction; FillMouseOver and
 * UpdateMouseOver do the same work, so every call writes the same text.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class StaticMouseOverProvider : IMouseOverProvider
    {
        private Entry title;
        private Entry description;
        private Entry effects;
        private Entry error;

        public StaticMouseOverProvider(Entry title, [Optional] Entry description, [Optional] Entry effects, [Optional] Entry error)
        {
            this.title = title;
            this.description = description;
            this.effects = effects;
            this.error = error;
        }

        public void FillMouseOver(MouseOver mouseOver)
        {
            UpdateMouseOver(mouseOver);
        }

        public void UpdateMouseOver(MouseOver mouseOver)
        {
            // A null tooltip is ignored.
            if(mouseOver != null)
            {
                // An entry with a null id gives an empty string instead of a LocaManager lookup,
                // so that part of the tooltip stays blank.
                mouseOver.Title = title.id == null ? string.Empty : LocaManager.Get(title);
                mouseOver.Description = description.id == null ? string.Empty : LocaManager.Get(description);
                mouseOver.Effects = effects.id == null ? string.Empty : LocaManager.Get(effects);
                mouseOver.Error = error.id == null ? string.Empty : LocaManager.Get(error);
            }
        }
    }
}
