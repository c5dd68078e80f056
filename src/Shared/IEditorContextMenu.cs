/*
 * Supplies context menu entries for an editor node and its tokens.
 */
using System.Collections.Generic;
namespace Seltalia.Shared{
public interface IEditorContextMenu
{
	IEnumerable<GenericContextMenuEntry> GetContextMenuItems(IChildAccess value, ITokenDump tokens);
}
}
