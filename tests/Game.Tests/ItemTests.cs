/*
 * Checks item generation and the party inventory. The first test walks every item level with a
 * fixed seed, comparing a quality-0 item with its template and a quality-20 equippable item's
 * enchantments against its name, stats and price. The second stacks items in a PartyInventory,
 * round-trips it through Serialize and Deserialize, and removes items one at a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests
{
    [Fact]
    public void ARandomItemOfALevelCarriesItsQualitysEnchantmentsInNameStatsAndPrice()
    {
        // A fixed seed makes every random draw repeatable, so the do/while loop below ends the
        // same way on each run.
        UnityEngine.Random.seed = 3;
        for (int level = 0; level <= ItemGenerator.MaxItemLevel; level++)
        {
            // At quality 0 the item is expected to match its template, which is looked up through
            // BaseName, in name and price.
            Item plain = ItemGenerator.GenerateRandomItem(level, 0f);
            Item template = ItemGenerator.GetAllItems().Single(i => i.name == plain.BaseName);
            Assert.Equal(level, plain.Level);
            Assert.Equal(template.Name, plain.Name);
            Assert.Equal(template.Price, plain.Price);

            // At quality 20 every equippable item gets three enchantments below two thirds of its level.
            EquippableItem magic;
            // Draws again until the result is equippable, because any other item casts to null
            // here.
            do
            {
                magic = ItemGenerator.GenerateRandomItem(level, 20f) as EquippableItem;
            } while (magic == null);
            EquippableItem basic = (EquippableItem)ItemGenerator.GetAllItems().Single(i => i.name == magic.BaseName);
            Assert.Equal(level, magic.Level);
            Assert.Equal(3, magic.Modifiers.Distinct().Count());
            // Enchantment level cap: at level 6 it is 2*6/3-1 = 3; at levels 0 and 1 the integer
            // result is -1, which Max clamps to 0.
            Assert.All(magic.Modifiers, m => Assert.True(m.Level <= Mathf.Max(0, 2 * level / 3 - 1)));
            // Enchantment names come before the base name in reverse order: modifiers [A, B, C] on
            // a sword give "C B A Sword".
            Assert.Equal(string.Join(" ", magic.Modifiers.Select(m => m.Name).Reverse()) + " " + basic.Name, magic.Name);
            Assert.Equal(basic.State.Attack + magic.Modifiers.Sum(m => m.State.Attack), magic.State.Attack);
            Assert.Equal(basic.State.Defense + magic.Modifiers.Sum(m => m.State.Defense), magic.State.Defense);
            // Each enchantment multiplies the price by 1.7^(level+1): a base of 100 with a level-0
            // and a level-1 modifier gives 100*1.7*2.89 = 491.3, rounded to 491.
            Assert.Equal(Mathf.RoundToInt(basic.Price * magic.Modifiers.Aggregate(1f, (p, m) => p * Mathf.Pow(1.7f, m.Level + 1))), magic.Price);
        }
    }

    [Fact]
    public void TheInventoryStacksItemsByNameAndRemovesThemOneAtATime()
    {
        PartyInventory inventory = new PartyInventory();
        Item vial = ItemGenerator.GenerateItem("Healing Vial");
        // GenerateItem hands back a new instance rather than the template, and null for an unknown
        // name.
        Assert.NotSame(ItemGenerator.GetItems().Single(i => i.name == "Healing Vial"), vial);
        Assert.Null(ItemGenerator.GenerateItem("No Such Item"));
        inventory.Add(vial);
        inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        inventory.Add(ItemGenerator.GenerateItem("Long Sword"));
        inventory.Add(ItemGenerator.GenerateItem("Long Sword"));
        // The three vials fold into one entry while the two swords stay as separate entries.
        Assert.Equal(new[] { "Healing Vial", "Long Sword", "Long Sword" }, inventory.Select(i => i.Name));
        // StackCount counts the copies beyond the first, so three vials give 2.
        Assert.Equal(2, vial.StackCount);

        PartyInventory loaded = new PartyInventory();
        loaded.Deserialize(inventory.Serialize());
        Assert.Equal(2, loaded[0].StackCount);
        Assert.IsType<Weapon>(loaded[1]);

        // A fresh vial removes from the stack, so removal matches by name; inventory[1] is the
        // first sword.
        Assert.True(inventory.Remove(ItemGenerator.GenerateItem("Healing Vial")));
        Assert.True(inventory.Remove(inventory[1]));
        Assert.Equal(1, vial.StackCount);
        Assert.Equal(2, inventory.Count);
        // The first call takes the stack from 1 to 0; the second removes the vial entry itself.
        inventory.Remove(vial);
        inventory.Remove(vial);
        Assert.Equal(new[] { "Long Sword" }, inventory.Select(i => i.Name));
    }
}
