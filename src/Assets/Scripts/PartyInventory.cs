using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Stackable items share one entry per BaseName. An entry's StackCount is the number of extra
/// copies beyond the first, so an entry holding three items has StackCount 2.
/// </summary>
[System.Serializable]
public class PartyInventory : IEnumerable<Item>
{
    static readonly System.Converter<Item, string> SerializerItem = new System.Converter<Item, string>(item => ItemGenerator.SerializeItem(item));
    static readonly System.Converter<string, Item> DeserializerItem = new System.Converter<string, Item>(id => ItemGenerator.DeserializeItem(id));

    public List<Item> Items = new List<Item>();

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public int Count { 
        get { return Items.Count; }
    }

    public int IndexOf(Item i) {
       return Items.IndexOf(i);
    }

    public Item this[int i] {
        get {
          return Items[i];
        }
        set { Items[i] = value; }
    }

    public void AddRange(IEnumerable<Item> itemList)
    {
        foreach (Item i in itemList)
            Add(i);
    }

    public IEnumerator<Item> GetEnumerator()
    {
        foreach (Item i in Items)
            yield return i;
    }

    public List<string> Serialize() {
        return Items.ConvertAll(SerializerItem);
    }

    public void Deserialize(List<string> items) {
        // This replaces the whole list and does not go through Add. Stacks come back exactly as
        // they were saved and are not merged again.
        Items = items.ConvertAll(DeserializerItem);
    }

    public void Add(Item item)
    {
        // if the item is an allows stacks
        if (item.Stackable)
        {
            // check to see if the item is already in the collection
            Item existingItem = Items.Find((i) => i.BaseName == item.BaseName);

            // add the item to the collection if it does not exist already
            if (null == existingItem)
            {
                Items.Add(item);
            }
            // increment the count on the existing item                
            else
            {
                // The incoming item brings its own extra copies plus itself. For example, an
                // existing count of 2 (three items) plus an incoming count of 0 (one item) gives 3
                // (four items).
                existingItem.StackCount += item.StackCount + 1;
            }
        }
        else // otherwise this is a unique item, always add it
        {
            // add item to the collection
            Items.Add(item);
        }
    }

    public void RemoveAt(int index) {
       // This goes through Remove, so a stackable entry loses one copy instead of being dropped
       // outright.
       Remove(Items[index]);
    }

    /// <summary>
    /// Remove an item from the inventory
    /// </summary>
    /// <returns><c>true</c>, if item was deleted, <c>false</c> otherwise.</returns>
    /// <param name="item">Item to remove</param>
    public bool Remove(Item item)
    {

        if (item.Stackable)
        {
            // The match is by BaseName, not by reference, so any item with that base name takes
            // one copy off the stack.
            Item existingItem = Items.Find((i) => i.BaseName == item.BaseName);
            if (null != existingItem)
            {
                existingItem.StackCount--;
                // The entry is dropped only when the count goes below zero, which means the last
                // copy (count 0) was just taken.
                if (existingItem.StackCount < 0)
                {
                    return Items.Remove(existingItem);
                }
                return true;
            }

            // stackable item not in list
            return false;
        }
        else
        {
            return Items.Remove(item);
        }
    }
}
