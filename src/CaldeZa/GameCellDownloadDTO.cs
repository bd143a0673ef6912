using System;
namespace CaldeZa
{
    [Serializable]
    public class GameCellDownloadDTO
    {
        public string gameCellId;          //game loading cell id.
        public string dateUpdate;          //Date update.
        public string checksum;            //Check sum.
        public string url;                 //Path to file.
        public string lang;
        public string cheat;
    }
    /// <summary>
    /// This wrapper lets the data array be read from a JSON object.
    /// </summary>
    [Serializable]
    public class GameCellDownloadDTOCollection
    {
        public GameCellDownloadDTO[] data;
    }
}
