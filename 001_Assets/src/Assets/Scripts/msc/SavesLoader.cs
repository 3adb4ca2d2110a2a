/*
 * Save-game model and its file storage. Nested serializable classes form a tree: r holds p
 * entries, which hold k entries, and r also holds one t, each writing and reading its fields under
 * fixed string keys. SavesLoader exposes one lazily loaded r through data: the first access builds
 * defaults, then Load overwrites them from a non-empty file if one exists. Save writes that object
 * back with BinaryFormatter, and reading goes through a binder that rejects every type outside
 * those four classes.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using UnityEngine;

public class zenmevik
{
    /// <summary>
    /// Root of the save; the default constructor builds five p entries and unlocks only the first.
    /// </summary>
    [System.Serializable]
    public class r : ISerializable
    {
        public int outfit = 0;
        public int currentLevel = 0;

        public p[] worldArray = new p[5]; 
        public bool musicEnabled = true;
        public bool soundsEnabled = true;
        public int musicVolume = 4;
        public int soundsVolume = 4;
        public int outfitUnlocked = 1;
        public t achievements = new t();
        public bool firstLaunch = true;
        public bool newOutfit = true;

        public r() {
            for (int i = 0; i < worldArray.Length; i++)
            {
                worldArray[i] = new p();
            }
            worldArray[0].unlocked = true;
        }

        /// <summary>
        /// Each field is stored under its key, and GetValue throws SerializationException for a
        /// missing name, so renaming a key stops older files from loading.
        /// </summary>
        private static string worldArrayPath = "gruiiioka";
        private static string musicEnabledPath = "gruiiiokaaa";
        private static string soundsEnabledPath = "gruiiiokaaaa";
        private static string musicVolumePath = "gruiiiokaa";
        private static string soundsVolumePath = "gruiiiokaah";
        private static string outfitPath = "gruiiiokauuuuaah";
        private static string outfitUnlockedPath = "gruiiiokauuiuuaah";
        private static string achievementPath = "gruiiiokaaah";
        private static string firstLaunchPath = "gruiiiokaaaah";
        private static string currentLevelPath = "gruiiiokaaaaah";
        private static string newOutfitPath = "gruiiiokaaaaaah";

        /// <summary>
        /// Runs instead of the default constructor when reading, though field initializers still
        /// run; every key except newOutfit must be present.
        /// </summary>
        public r(SerializationInfo info, StreamingContext context) {
            // The stored array replaces the five defaults, so the world count after loading is
            // whatever the file held.
            worldArray = (p[])info.GetValue(worldArrayPath, typeof(p[]));
            musicEnabled = (bool)info.GetValue(musicEnabledPath, typeof(bool));
            soundsEnabled = (bool)info.GetValue(soundsEnabledPath, typeof(bool));
            musicVolume = (int)info.GetValue(musicVolumePath, typeof(int));
            soundsVolume = (int)info.GetValue(soundsVolumePath, typeof(int));
            outfit = (int)info.GetValue(outfitPath, typeof(int));
            outfitUnlocked = (int)info.GetValue(outfitUnlockedPath, typeof(int));
            achievements = (t)info.GetValue(achievementPath, typeof(t));
            firstLaunch = (bool)info.GetValue(firstLaunchPath, typeof(bool));
            currentLevel = (int)info.GetValue(currentLevelPath, typeof(int));
            // newOutfit is found by scanning entries, so a file without that key keeps the default
            // true.
            foreach(SerializationEntry entry in info) {
                if(entry.Name == newOutfitPath)
                    newOutfit = (bool)entry.Value;
            }
        }

        /// <summary>
        /// Writes all eleven keys, including newOutfit, so files written now satisfy every read in
        /// the constructor above.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue(worldArrayPath, worldArray);
            info.AddValue(musicEnabledPath, musicEnabled);
            info.AddValue(soundsEnabledPath, soundsEnabled);
            info.AddValue(musicVolumePath, musicVolume);
            info.AddValue(soundsVolumePath, soundsVolume);
            info.AddValue(outfitPath, outfit);
            info.AddValue(outfitUnlockedPath, outfitUnlocked);
            info.AddValue(achievementPath, achievements);
            info.AddValue(firstLaunchPath, firstLaunch);
            info.AddValue(currentLevelPath, currentLevel);
            info.AddValue(newOutfitPath, newOutfit);
        }

        /// <summary>
        /// Sums deathCount over every level of every world, e.g. levels with 3 and 4 deaths give 7.
        /// </summary>
        public int totalDeath {
            get {
                int deathCount = 0;
                foreach(p world in worldArray) {
                    foreach(p.k level in world.levelArray) {
                        deathCount += level.deathCount;
                    }
                }
                return deathCount;
            }
        }

        /// <summary>
        /// Same double loop as totalDeath, summing bigTVSaved instead.
        /// </summary>
        public int totalBigTV {
            get {
                int bigTVCount = 0;
                foreach(p world in worldArray) {
                    foreach(p.k level in world.levelArray) {
                        bigTVCount += level.bigTVSaved;
                    }
                }
                return bigTVCount;
            }
        }
    }

    /// <summary>
    /// Holds 21 k entries with the first unlocked; its own unlocked stays false unless set, as r
    /// does for world 0.
    /// </summary>
    [System.Serializable]
    public class p : ISerializable {

        public bool unlocked;
        public k[] levelArray = new k[21];

        public p() {
            for(int i = 0 ; i < levelArray.Length;i++) {
                levelArray[i] = new k();
            }
            levelArray[0].unlocked = true;
        }

        private static string levelArrayPath = "gruiok";
        private static string unlockedPath = "gruiiok";

        /// <summary>
        /// Both keys are required, and the level count comes from the file rather than the 21
        /// defaults.
        /// </summary>
        public p(SerializationInfo info, StreamingContext context) {
            levelArray = (k[])info.GetValue(levelArrayPath, typeof(k[]));
            unlocked = (bool)info.GetValue(unlockedPath, typeof(bool));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue(levelArrayPath, levelArray);
            info.AddValue(unlockedPath, unlocked);
        }

        /// <summary>
        /// Per-level record; a new one is locked, with zero counts and bestTime -1.
        /// </summary>
        [System.Serializable]
        public class k : ISerializable
        {

            public bool unlocked;
            public int bigTVSaved = 0;
            public int miniTVSaved = 0;
            public int deathCount = 0;
            public float bestTime = -1;

            public k() {

            }

            private static string unlockedPath = "gruiiiik";
            private static string bigTVSavedPath = "gruiiik";
            private static string miniTVSavedPath = "gruiik";
            private static string deathCounterPath = "gruuikuik";
            private static string bestTimePath = "zenmevik";

            public k(SerializationInfo info, StreamingContext context) {
                unlocked = (bool)info.GetValue(unlockedPath, typeof(bool));
                bigTVSaved = (int)info.GetValue(bigTVSavedPath, typeof(int));
                miniTVSaved = (int)info.GetValue(miniTVSavedPath, typeof(int));
                deathCount = (int)info.GetValue(deathCounterPath, typeof(int));
                bestTime = (float)info.GetValue(bestTimePath, typeof(float));
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context) {
                info.AddValue(unlockedPath, unlocked);
                info.AddValue(bigTVSavedPath, bigTVSaved);
                info.AddValue(miniTVSavedPath, miniTVSaved);
                info.AddValue(deathCounterPath, deathCount);
                info.AddValue(bestTimePath, bestTime);
            }
        }
    }
    
    /// <summary>
    /// Counters, each stored under its own key and all required when reading.
    /// </summary>
    [System.Serializable]
    public class t : ISerializable
    {
        public int miniTVCount = 0;
        public int bigTVCount = 0;
        public int jumpCount = 0;
        public int slideBarCount = 0;
        public int bossCapaDodgeCount = 0;
        public int lianeCount = 0;
        public int cannonShotCount = 0;
        public int circuitCount = 0;
        public int deathCount = 0;
        public int retryLevelCount = 0;
        public int playTime = 0;

        public t() {

        }

        private static string miniTVCountPath = "gruiuik";
        private static string bigTVCountPath = "gruiuiuik";
        private static string jumpCountPath = "gruiuiuiuik";
        private static string slideBarCountPath = "gruiuiuiuiuik";
        private static string bossCapaDodgeCountPath = "gruiuiuiuiuiuik";
        private static string lianeCountPath = "gruiuiuiuiuiuiuik";
        private static string cannonShotCountPath = "gruiuiuiuiuiuiuiuik";
        private static string circuitCountPath = "gruiuiuiuiuiuiuiuiuik";
        private static string deathCountPath = "gruiuiuiuiuiuiuiuiiuiuik";
        private static string retryLevelCountPath = "gruiuiuiuiuiuiuiuiuiuiuik";
        private static string playTimePath = "gruiuiuiuiuiuiuiuiuiuiuiuik";

        public t(SerializationInfo info, StreamingContext context) {
            miniTVCount = (int)info.GetValue(miniTVCountPath, typeof(int));
            bigTVCount = (int)info.GetValue(bigTVCountPath, typeof(int));
            jumpCount = (int)info.GetValue(jumpCountPath, typeof(int));
            slideBarCount = (int)info.GetValue(slideBarCountPath, typeof(int));
            bossCapaDodgeCount = (int)info.GetValue(bossCapaDodgeCountPath, typeof(int));
            lianeCount = (int)info.GetValue(lianeCountPath, typeof(int));
            cannonShotCount = (int)info.GetValue(cannonShotCountPath, typeof(int));
            circuitCount = (int)info.GetValue(circuitCountPath, typeof(int));
            deathCount = (int)info.GetValue(deathCountPath, typeof(int));
            retryLevelCount = (int)info.GetValue(retryLevelCountPath, typeof(int));
            playTime = (int)info.GetValue(playTimePath, typeof(int));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue(miniTVCountPath, miniTVCount);
            info.AddValue(bigTVCountPath, bigTVCount);
            info.AddValue(jumpCountPath, jumpCount);
            info.AddValue(slideBarCountPath, slideBarCount);
            info.AddValue(bossCapaDodgeCountPath, bossCapaDodgeCount);
            info.AddValue(lianeCountPath, lianeCount);
            info.AddValue(cannonShotCountPath, cannonShotCount);
            info.AddValue(circuitCountPath, circuitCount);
            info.AddValue(deathCountPath, deathCount);
            info.AddValue(retryLevelCountPath, retryLevelCount);
            info.AddValue(playTimePath, playTime);
        }
    }
}

public static class SavesLoader
{
    /// <summary>
    /// Backing store for data; stays null until data is first read.
    /// </summary>
    [SerializeField]
    private static zenmevik.r _data;
    public static string savedDataPath = "MechanicEscapeSave.slk";
    public static zenmevik.r data {
        get {
            // Defaults are assigned before Load, so if Load throws, later reads return those
            // defaults instead of retrying.
            if(_data == null) {
                _data = new zenmevik.r();
                Load();
            }
            return _data;
        }
    }
   
    public sealed class VersionDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Ignores the assembly name in the stream and resolves the type name in the running
        /// assembly, so a file written by another build still binds. Names that do not resolve, or
        /// resolve to anything outside the save classes, throw.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) {
            if(!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) {
                Type typeToDeserialize = null;
                assemblyName = Assembly.GetExecutingAssembly().FullName;

                // The following line of code returns the type.
                typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                if(!isSaveType(typeToDeserialize)) {
                    throw new SerializationException("Unexpected type in save data: " + typeName);
                }
                return typeToDeserialize;
            }
            return null;
        }

        private static bool isSaveType(Type type) {
            // Arrays are unwrapped to their element type, so p[] and k[] pass as p and k.
            while(type != null && type.IsArray) {
                type = type.GetElementType();
            }
            return type == typeof(zenmevik.r) || type == typeof(zenmevik.p) || type == typeof(zenmevik.p.k) || type == typeof(zenmevik.t);
        }

    }
    public static void Save() {
        // FileMode.Create replaces any existing file; reading data below may first load the old
        // file if data was never read.
        Stream destination = File.Open(Application.persistentDataPath + '/' + savedDataPath, FileMode.Create);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new VersionDeserializationBinder();
        try {
            formatter.Serialize(destination, data);
        }
        finally {
            // Closing in finally releases the file even when Serialize throws.
            destination.Close();
        }
    }

    public static bool isLevelUnlocked(int currentLevel) {
        int world = 0;
        // Twenty levels per world: index 45 becomes world 2, level 5, while 19 stays world 0,
        // level 19.
        while(currentLevel > 19) {
            currentLevel -= 20;
            ++world;
        }
        return data.worldArray[world].levelArray[currentLevel].unlocked;
    }

    private static void Load() {
        Stream source;
        // Looks in persistentDataPath first, then the working directory; if neither file exists,
        // the defaults stay.
        if(File.Exists(Application.persistentDataPath + '/' + savedDataPath))
            source = File.Open(Application.persistentDataPath + '/' + savedDataPath, FileMode.Open);
        else if(File.Exists(savedDataPath))
            source = File.Open(savedDataPath, FileMode.Open);
        else
            return;


        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new VersionDeserializationBinder();

        try {
            // An empty file is skipped and the defaults stay; a deserialization error propagates
            // after the stream is closed.
            if(source.Length > 0) {
                _data = (zenmevik.r)formatter.Deserialize(source);
            }
        }
        finally {
            source.Close();
        }
    }
}
