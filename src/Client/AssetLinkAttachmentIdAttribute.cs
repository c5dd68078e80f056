/*
 * Empty PropertyAttribute used as a marker on serialized fields; it carries no data.
 */
using UnityEngine;

namespace Seltalia.Client {
    public class AssetLinkAttachmentIdAttribute : PropertyAttribute {
    }
}
