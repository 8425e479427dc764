/*
 * Chest whose gold and items are rolled by ChooseTreasure and handed over when it is clicked from
 * its own or a neighbouring tile. Opening it counts as the player's turn, marks it open, shows the
 * reward, plays the sound through SoundManager, reports the find to Game and destroys the object.
 * The rolled contents are saved after the base data in the order they are read.
 */
using UnityEngine;
using System;
using System.Xml;

public class Treasure : InteractiveObject
{
    public bool IsOpen = false;
    public AudioClip SoundOpened;

    TownResources m_resources;
    ItemList m_items;

    protected void Start()
    {
        base.Start();
        SetState(IsOpen);
    }

    public void ChooseTreasure(int level, int quality)
    {
        // Indexed by quality, so quality must be 0 to 3. For example, level 2 with quality 1 gives
        // 200 gold, rolled between about 133 and 267 and then truncated.
        float[] quality_mult = { 1f, 2f, 5f, 7.5f };
        const float base_gold = 50f;

        const float variance = 1f / 3f;

        float gold = level * base_gold * quality_mult[quality];
        float gold_final = UnityEngine.Random.Range(gold * (1f - variance),  gold * (1f + variance));

        m_resources = new TownResources
        {
            Gold = (int)gold_final
        };

        m_items = new ItemList();

        // Each pass needs a fresh roll at or under item_chance, which halves after each item, up
        // to quality+1 items. Quality 0 starts at 25%, while quality 2 starts at 1.25, so its
        // first item is certain.
        for (float item_chance = .25f + (quality * .5f); UnityEngine.Random.value <= item_chance && m_items.Items.Count < quality + 1; item_chance *= .5f)
        {
            float rarity = .5f + quality / 2f; // treasure is rare
            var item = ItemGenerator.GenerateRandomItem(level / 4, level / 2, rarity);
            m_items.Items.Add(item);
        }

        Debug.Log("Treasure: (" + quality + ") " + m_resources.Gold + "G, " + string.Join(", ", m_items.Items.ConvertAll<string>(i=>i.ToString()).ToArray()));
    }

    void SetState(bool state)
    {
        IsOpen = state;
        if (IsOpen)
        {
            transform.Translate(new Vector3(0f, -.2f, 0f));
            // Disabling the collider stops further clicks. Passing false later does not undo the
            // move or the collider.
            collider.enabled = false;
        }
    }

    void OnMouseUpAsButton()
    {
        if (TurnManager.TurnModes.Adventure == m_turnManager.Mode && !m_turnManager.Paused && !IsOpen)
        {
            var playerpos = Dungeon.Instance.GetActivePlayer().position;
            float dist = Vector3.Distance(playerpos, new Vector3(transform.position.x, 0, transform.position.z));
            Debug.Log("Distance " + dist);
            if (dist <= 1.1f)
            {
                m_turnManager.UserActed();
                Debug.Log("Chest Opened " + transform.position);
                SetState(true);
                m_turnManager.ShowReward("Treasure!", m_resources, m_items.Items, 0);
                // Played through SoundManager rather than this object, which Destroy removes
                // below.
                SoundManager.Instance.PlaySound(this.SoundOpened);
                Game.TreasureFound();
                Destroy(this.gameObject);
            }
            else
            {
                Debug.Log("Chest too far to open " + transform.position);
            }
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        m_resources = reader.Read<TownResources>();
        m_items = reader.Read<ItemList>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(m_resources);
        writer.Write(m_items);
    }
}
