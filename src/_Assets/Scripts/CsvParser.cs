/*
 * Loads a text resource and passes each data row, split on commas, to a caller-supplied delegate,
 * skipping the header line. The Parse helpers then read fixed-order column groups from such a row.
 * Each helper advances a shared offset, so several calls can be chained across one row.
 */
using UnityEngine;
using System.IO;

public class CsvParser
{

	// -----------------------------------------------------------------------
	public static void Parse(string resourceName, Parser parser)
    {
        // The resource must exist and be a TextAsset; otherwise the as cast gives null and reading
        // its text throws.
        TextAsset source = Resources.Load(resourceName) as TextAsset;
        using (StringReader rdr = new StringReader(source.text))
        {
            // The first line is treated as a header and discarded.
            rdr.ReadLine(); // ignore first line
            string line = null;
            do
            {
                line = rdr.ReadLine();
                if (null != line)
                {
                    // Plain comma split: a quoted field containing a comma is split like any
                    // other, and an empty line still reaches the parser as one empty field.
                    string[] parts = line.Split(',');
                    // invoke a parser
                    parser(parts);
                }

            } while (null != line);
        }
        // The asset is released only after every row has been passed on.
        Resources.UnloadAsset(source);
    }

	// -----------------------------------------------------------------------
    public delegate void Parser(string[] parts);

	// -----------------------------------------------------------------------
    public static CreatureAttributes ParseAttributes(string[] parts, ref int offset)
    {
        CreatureAttributes attr = new CreatureAttributes();
        // Column order is fixed as Strength, Endurance, Agility, Speed, Intelligence, Will; offset
        // ends six past where it began.
        attr.Strength = ReadInt(parts[offset++]);
        attr.Endurance = ReadInt(parts[offset++]);
        attr.Agility = ReadInt(parts[offset++]);
        attr.Speed = ReadInt(parts[offset++]);
        attr.Intelligence = ReadInt(parts[offset++]);
        attr.Will = ReadInt(parts[offset++]);
        return attr;
    }

	// -----------------------------------------------------------------------
    public static CreatureState ParseState(string[] parts, ref int offset)
    {
        CreatureState state = new CreatureState();
        state.Attack = ReadInt(parts[offset++]);
        state.Defense = ReadInt(parts[offset++]);
        state.Dodge = ReadInt(parts[offset++]);
        state.Critical = ReadInt(parts[offset++]);
        state.HP = ReadInt(parts[offset++]);
        state.MP = ReadInt(parts[offset++]);
        // The row gives only current HP and MP, and the maxima are set equal to them, so a row
        // with HP 30 starts at 30/30.
        state.MaxHP = state.HP;
        state.MaxMP = state.MP;
        return state;
    }

	// -----------------------------------------------------------------------
    public static CreatureResistances ParseResistances(string[] parts, ref int offset)
    {
        CreatureResistances res = new CreatureResistances();
        res.Neutral = ReadInt(parts[offset++]);
        res.Air = ReadInt(parts[offset++]);
        res.Earth = ReadInt(parts[offset++]);
        res.Fire = ReadInt(parts[offset++]);
        res.Water = ReadInt(parts[offset++]);
        res.Light = ReadInt(parts[offset++]);
        res.Dark = ReadInt(parts[offset++]);
        return res;
    }

	// -----------------------------------------------------------------------
    public static int ReadInt(string s)
    {
        int result;
        // A blank or non-numeric cell yields 0, because TryParse sets result to 0 on failure.
        int.TryParse(s, out result);
        return result;
    }

}
