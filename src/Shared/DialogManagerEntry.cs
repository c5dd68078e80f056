/*
 * One dialog entry: localized text, the entity3d int, and a tutorial flag.
 */
using Loca = Seltalia.Shared.Loca;
namespace Seltalia.Shared{

public struct DialogManagerEntry {

	public Loca.Entry text;
	public int entity3d;
	public bool isTutorial;

}

}
