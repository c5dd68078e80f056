/*
 * Mouse-over provider whose title, description, effects and error are plain public strings. The
 * overridden properties return them unchanged, so callers fill the fields in directly.
 */
namespace Seltalia.Client
{
    public class StringMouseOverProvider : MouseOverProviderBase {
        public string title;
        public string description;
        public string effects;
        public string error;

        public override string Title { get { return title; } }
        public override string Description { get { return description; } }
        public override string Effects { get { return effects; } }
        public override string Error { get { return error; } }
    }
}
