/*
 * An ordered list of creatures where null entries stand for empty slots. Active members skip
 * nulls, and living members also require Alive status. Adding fills the first empty slot or
 * appends, then sets the creature's Party to this party. FindEmptySlot looks for a battle position
 * that no living member holds.
 */
using System.Collections.Generic;
using System.Linq;

public class Party
{
	public List<Creature> Members = new List<Creature>();

	public Party()
	{
	}

	public Party(int size)
	{
		for (int i = 0; i < size; i++)
		{
			// Preset nulls give the party fixed, empty positions to fill.
			Members.Add(null);
		}
	}

	public IEnumerable<Creature> ActiveMembers
	{
		get { return Members.Where(c => null != c); }
	}

	public IEnumerable<Creature> LivingMembers
	{
		get { return ActiveMembers.Where(c => CreatureStatus.Alive == c.Status); }
	}

	public int NumMembers
	{
		// Null slots are counted too: Party(4) with one member reports 4, while ActiveMembers
		// yields 1.
		get { return Members.Count; }
	}

	public int NumLivingMembers
	{
		get { return LivingMembers.Count(); }
	}

	public bool IsEmpty
	{
		get { return !ActiveMembers.Any(); }
	}

	public Creature Leader
	{
		// The leader is the first non-null member in list order, or null when the party is empty.
		get { return ActiveMembers.FirstOrDefault(); }
	}

	public void AddToParty(Creature c)
	{
		int slot = Members.IndexOf(null);
		if (-1 == slot)
		{
			Members.Add(c);
		}
		else
		{
			Members[slot] = c;
		}
		c.Party = this;
	}

	public void AddToParty(Creature c, int slot)
	{
		// The slot must already exist, or the list throws. Whatever creature held it is
		// overwritten without its Party being changed.
		Members[slot] = c;
		c.Party = this;
	}

	public BattleSlot FindEmptySlot()
	{
		// Positions are tried front-left, front-right, rear-left, rear-right. Position is tested
		// as bit flags, so one member can block both sides, and dead members block none.
		foreach (BattleRow row in new[] { BattleRow.Front, BattleRow.Rear })
		{
			foreach (BattlePosition position in new[] { BattlePosition.Left, BattlePosition.Right })
			{
				if (!LivingMembers.Any(c => c.BattleRow == row && 0 != (c.BattlePosition & position)))
				{
					return new BattleSlot { Row = row, Position = position };
				}
			}
		}
		// None for both row and position means all four positions are taken.
		return new BattleSlot { Row = BattleRow.None, Position = BattlePosition.None };
	}
}
