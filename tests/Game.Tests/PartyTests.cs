/*
 * Exercises Party membership with bare monsters built from a MonsterClass made at run time. Sized
 * parties keep members in fixed slots with null holes, while an open Party() appends in add order.
 * The tests also separate active members from living ones and trace the order in which
 * FindEmptySlot offers battle slots as members are placed or die.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PartyTests
{
    static Monster MakeMonster(string name)
    {
        // The class gets a base state with MaxHP 10, plus empty resistances and attributes, before
        // CreateMonster builds a monster from it; such a monster counts as living until its HP is
        // set to 0 or below.
        var mc = ScriptableObject.CreateInstance<MonsterClass>();
        mc.name = name;
        mc.BaseState = new CreatureState { MaxHP = 10 };
        mc.BaseResistances = new CreatureResistances();
        mc.BaseAttributes = new CreatureAttributes();
        return Monster.CreateMonster(mc);
    }

    static Monster PlaceAt(Party party, string name, BattleRow row, BattlePosition position)
    {
        var m = MakeMonster(name);
        // Row and position are set before AddToParty, so the slot counts as taken when
        // FindEmptySlot is next asked.
        m.BattleRow = row;
        m.BattlePosition = position;
        party.AddToParty(m);
        return m;
    }

    [Fact]
    public void SizedPartyKeepsMembersInTheirSlots()
    {
        var party = new Party(6);
        var a = MakeMonster("A");
        var b = MakeMonster("B");

        Assert.True(party.IsEmpty);
        // Members go into slots 3 and then 1, out of order.
        party.AddToParty(b, 3);
        party.AddToParty(a, 1);

        // NumMembers reports the slot count, 6, not the two members.
        Assert.Equal(6, party.NumMembers);
        Assert.Same(a, party.Members[1]);
        Assert.Same(b, party.Members[3]);
        Assert.Null(party.Members[0]);
        Assert.Same(party, a.Party);
        // ActiveMembers skips the null holes and keeps slot order; the Leader is the member in
        // slot 1, not the one added first.
        Assert.Equal(new Creature[] { a, b }, party.ActiveMembers);
        Assert.Same(a, party.Leader);
        Assert.False(party.IsEmpty);
    }

    [Fact]
    public void AddingWithoutASlotFillsTheFirstHoleThenAppends()
    {
        var sized = new Party(3);
        sized.AddToParty(MakeMonster("A"), 0);
        var filler = MakeMonster("B");
        // Without an index the sized party fills the first hole, slot 1.
        sized.AddToParty(filler);
        Assert.Same(filler, sized.Members[1]);

        var open = new Party();
        var first = MakeMonster("C");
        var second = MakeMonster("D");
        open.AddToParty(first);
        open.AddToParty(second);
        Assert.Equal(new Creature[] { first, second }, open.Members);
        Assert.Same(open, second.Party);
    }

    [Fact]
    public void DeadMembersStayActiveButNotLiving()
    {
        var party = new Party(4);
        var alive = MakeMonster("Alive");
        var dead = MakeMonster("Dead");
        party.AddToParty(dead, 0);
        party.AddToParty(alive, 2);

        // HP 0 marks the member as dead; the later -5 shows negative HP counts as dead as well.
        dead.Stats.HP = 0;

        Assert.Equal(new Creature[] { dead, alive }, party.ActiveMembers);
        Assert.Equal(new Creature[] { alive }, party.LivingMembers);
        Assert.Equal(1, party.NumLivingMembers);

        alive.Stats.HP = -5;
        Assert.Equal(0, party.NumLivingMembers);
        // IsEmpty stays false while dead members remain.
        Assert.False(party.IsEmpty);
    }

    static void AssertEmptySlot(Party party, BattleRow row, BattlePosition position)
    {
        BattleSlot slot = party.FindEmptySlot();
        Assert.Equal(row, slot.Row);
        Assert.Equal(position, slot.Position);
    }

    [Fact]
    public void EmptySlotSearchFillsTheFrontRowFirstAndDeadMembersFreeTheirSlot()
    {
        var party = new Party();
        // Traced order: an empty party offers Front Left; with a member at Front Center the next
        // offer is Rear Left, then Rear Right.
        AssertEmptySlot(party, BattleRow.Front, BattlePosition.Left);

        var front = PlaceAt(party, "A", BattleRow.Front, BattlePosition.Center);
        AssertEmptySlot(party, BattleRow.Rear, BattlePosition.Left);

        PlaceAt(party, "B", BattleRow.Rear, BattlePosition.Left);
        AssertEmptySlot(party, BattleRow.Rear, BattlePosition.Right);

        PlaceAt(party, "C", BattleRow.Rear, BattlePosition.Right);
        // Row None and position None mean no slot is free.
        AssertEmptySlot(party, BattleRow.None, BattlePosition.None);

        front.Stats.HP = 0;
        // Once the front member dies, Front Left is offered again.
        AssertEmptySlot(party, BattleRow.Front, BattlePosition.Left);
    }
}
