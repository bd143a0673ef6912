/*
 * Serializable record describing a game cell; dates stay strings, while hoursNumber is the only
 * integer field.
 */
using System;
namespace CaldeZa
{
    [Serializable]
    public class GameCellDTO
    {
        public string checksum;
        public string dateCreate;
        public string dateUpdate;
        public string gameCellId;
        public int hoursNumber;
        public string platformOS;
        public string status;
        public string lang;
        public string cheat;
    }
}
