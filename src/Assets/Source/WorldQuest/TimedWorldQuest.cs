/*
 * World quest with a turn countdown. Each NextTurn lowers TimeLimit, and when it reaches zero the
 * quest is reported failed to the objects at its start and end. It is then marked completed so the
 * quest manager drops it.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class TimedWorldQuest : WorldQuest
{
        public int TimeLimit;

        public TimedWorldQuest()
        {
        }

        public TimedWorldQuest(QuestType type, Point start, Point end, int limit)
            : base(type, start, end)
        {
            TimeLimit = limit;
        }

        public override void NextTurn()
        {
            base.NextTurn();


            TimeLimit--;

            // For example, a limit of 3 reaches 0 on the third turn.
            if (TimeLimit == 0)
            {
                MessageLog.AddMessage("Failed Quest: " + Description, Color.red );
                WorldObject wo = Game.World.FindObject(Start);
                if (wo != null)
                {
                    wo.QuestFailed(this);
                }
                wo = Game.World.FindObject(End);
                if (wo != null)
                {
                    wo.QuestFailed(this);
                }

                Completed = true;
            }
        }

        /// <summary>
        /// Quest's constructor calls this before TimeLimit is assigned, so the limit is substituted
        /// correctly only when Begin rebuilds the texts.
        /// </summary>
        public override string FixString(string template)
        {
            template = base.FixString(template);

            template = template.Replace("{TimeLimit}", TimeLimit.ToString());

            return template;
        }


        public override void ReadXml(System.Xml.XmlReader reader)
        {
            base.ReadXml(reader);

            // Read after the base fields, in the same order WriteXml writes it.
            TimeLimit = XmlReaderEx.Read<int>(reader); 
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            base.WriteXml(writer);

            XmlWriterEx.Write<int>(writer, TimeLimit);
        }
}
