/*
 * Holds a short summary of one save, covering its names, version, timing, population and game
 * version, as a behavior-free [Serializable] record.
 */
using System;

namespace Ixmezo
{
    [Serializable]
    public class SaveMetaData
    {
        public string _fileName;
        public string _saveName;
        public int _saveVersion;
        public float _gameElapsedTime;
        public DateTime _saveDateTime;
        public int _populationCount;
        public string _gameVersion;
    }
}
