/*
 * Owner of an entity in one byte: 0 is invalid, 1 to 4 are players, 5 to 14 AI players, 15 angry
 * monsters, 16 neutral; the trailing names are aliases.
 */
using Seltalia.Shared;

namespace Seltalia.Shared
{
	public enum OwnerEn : byte
	{
		 Invalid		= 0,
		 SinglePlayer	= 1,
		 Player2		= 2,
		 Player3		= 3,
		 Player4		= 4,
		 AIPlayer5		= 5,
		 AIPlayer6		= 6,
		 AIPlayer7		= 7,
		 AIPlayer8		= 8,
		 AIPlayer9		= 9,
		 AIPlayer10		= 10,
		 AIPlayer11		= 11,
		 AIPlayer12		= 12,
		 AIPlayer13		= 13,
		 AIPlayer14		= 14,
         
         [Description("Hardwired to an owner that is in no alliance and is hostile to everything except other angry monster.")]
		 AIAngryMonster15		= 15,
		 
		 
		 [Description("Neutral NPC's and stuff. Never participate in any fight. (similar to 'Combat.ignored')")]
		 NeutralPlayer16	= 16,
		 // Names used by callers; aliases of the values above (saved values stay as they are).
		 None = Invalid,
		 /// <summary>
		 /// Every alias below shares its target's value, so a switch cannot list both an alias and
		 /// its target as cases.
		 /// </summary>
		 Default = Invalid,
		 Everyone = Invalid,
		 NoOne = Invalid,
		 Nobody = Invalid,
		 Unused = Invalid,
		 UnPossessed0 = Invalid,
		 Server = Invalid,
		 Player1 = SinglePlayer,
		 Client = SinglePlayer,
		 Player10 = AIPlayer10,
		 /// <summary>
		 /// AI1 and Computer1 both resolve to AIPlayer5, value 5, the first AI slot.
		 /// </summary>
		 AI1 = AIPlayer5,
		 Computer1 = AIPlayer5,
		 NeutralMonster = AIAngryMonster15,
		 AI16 = NeutralPlayer16,
		 Neutral = NeutralPlayer16,
	}
}
