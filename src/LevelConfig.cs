/*
 * Defines a level as an asset created from the editor menu. It holds basic info, background and
 * music, grid size, sunlight rules, a list of waves that each hold zombie spawn entries, and win
 * conditions. The helper methods only read the wave list. They count waves, major waves and
 * zombies, and derive a rough difficulty from those counts.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LevelConfig", menuName = "PvZ/关卡配置", order = 1)]
public class LevelConfig : ScriptableObject
{
    [Header("关卡基本信息")]
    public string levelName = "测试关卡";
    public string levelDescription = "这是一个测试关卡";
    public string sceneName = "GameScene";
    
    [Header("关卡背景")]
    public string backgroundType = "lawn";

    [Header("关卡音乐")]
    [Tooltip("选卡完成后播放的背景音乐名称")]
    public string levelMusicName = "";
    
    [Tooltip("音乐音量(0-1)")]
    [Range(0f, 1f)]
    public float musicVolume = 1f;
    
    [Header("解锁植物图标")]
    public Sprite unlockablePlantIcon;

    [Header("可用格子")]
    [Tooltip("可种植的列数")]
    public int availableColumns = 9;
    /// <summary>
    /// The default of 5 rows matches the default spawn row range of 0 to 4 in ZombieSpawnData.
    /// </summary>
    [Tooltip("可种植的行数")]
    public int availableRows = 5;

    [Header("初始阳光")]
    [Tooltip("关卡开始时的阳光数量")]
    public int initialSunlight = 50;
    
    [Header("阳光产出")]
    [Tooltip("从天上掉落阳光的时间间隔(秒)")]
    public float sunDropInterval = 10f;
    [Tooltip("每次掉落的阳光数量")]
    public int sunDropAmount = 25;
    
    [Header("波次配置")]
    [Tooltip("关卡的所有波次")]
    public List<WaveData> waves = new List<WaveData>();
    
    [Header("胜利条件")]
    [Tooltip("完成所有波次后是否自动获胜")]
    public bool winAfterAllWaves = true;
    
    [Tooltip("存活时间(秒)胜利,0表示不启用此条件")]
    public float survivalTimeToWin = 0f;
    
    [Tooltip("击杀特定数量僵尸后胜利,0表示不启用此条件")]
    public int zombieKillsToWin = 0;
    
    [Header("特殊物品")]
    [Tooltip("关卡中出现的特殊物品")]
    public List<string> specialItems = new List<string>();
    
    /// <summary>
    /// 波次数据结构
    /// </summary>
    [System.Serializable]
    public class WaveData
    {
        public string waveName = "普通波次";
        
        [Tooltip("波次开始前的延迟时间(秒)")]
        public float delayBeforeWave = 10f;
        
        [Tooltip("该波次完成后的奖励阳光数量")]
        public int sunReward = 0;
        
        [Tooltip("是否是大波僵尸(显示一大波僵尸来袭)")]
        public bool isMajorWave = false;
        
        [Tooltip("波次中的僵尸配置")]
        public List<ZombieSpawnData> zombies = new List<ZombieSpawnData>();
    }
    
    /// <summary>
    /// 僵尸生成数据结构
    /// </summary>
    [System.Serializable]
    public class ZombieSpawnData
    {
        /// <summary>
        /// GetZombieCountByType matches this field by exact string comparison.
        /// </summary>
        public string zombieType;
        
        public int count;
        
        [Tooltip("生成僵尸的最小行索引(从0开始)")]
        public int minRow = 0;
        
        [Tooltip("生成僵尸的最大行索引(包含)")]
        public int maxRow = 4; // 默认最大行索引(对应5行)
        
        [Tooltip("是否只在随机行生成")]
        public bool randomRowsOnly = false;
        
        [Tooltip("生成间隔时间(秒)")]
        public float spawnInterval = 3f;
    }
    
    /// <summary>
    /// 获取关卡总波数
    /// </summary>
    public int GetTotalWaves()
    {
        return waves.Count;
    }
    
    /// <summary>
    /// 获取关卡大波数量
    /// </summary>
    public int GetMajorWaveCount()
    {
        int count = 0;
        foreach (var wave in waves)
        {
            if (wave.isMajorWave) count++;
        }
        return count;
    }
    
    /// <summary>
    /// 获取关卡中所有僵尸总数
    /// </summary>
    public int GetTotalZombieCount()
    {
        int total = 0;
        foreach (var wave in waves)
        {
            foreach (var zombie in wave.zombies)
            {
                // Counts are summed over every entry of every wave, and a wave with no entries
                // adds 0.
                total += zombie.count;
            }
        }
        return total;
    }

    /// <summary>
    /// 获取指定波次的僵尸总数
    /// </summary>
    public int GetZombieCountInWave(int waveIndex)
    {
        // An out-of-range index returns 0 instead of throwing, so callers can ask about a wave
        // past the last one.
        if (waveIndex < 0 || waveIndex >= waves.Count)
            return 0;
            
        int count = 0;
        foreach (var zombie in waves[waveIndex].zombies)
        {
            count += zombie.count;
        }
        return count;
    }

    /// <summary>
    /// 获取指定波次中指定类型僵尸的数量
    /// </summary>
    public int GetZombieCountByType(int waveIndex, string zombieType)
    {
        if (waveIndex < 0 || waveIndex >= waves.Count)
            return 0;
            
        foreach (var zombie in waves[waveIndex].zombies)
        {
            // Only the first entry with a matching type is returned. A wave listing Basic with
            // count 3 and later Basic with count 2 yields 3, not 5.
            if (zombie.zombieType == zombieType)
                return zombie.count;
        }
        return 0;
    }

    /// <summary>
    /// 基于僵尸数量和波数估计的难度(1-5)
    /// </summary>
    public int EstimateDifficulty()
    {
        int totalZombies = GetTotalZombieCount();
        int majorWaves = GetMajorWaveCount();
        
        // The checks run in order and the first match wins, and level 1 depends only on the zombie
        // total. Example: 40 zombies with 3 major waves fails the under-50 test because 3 is more
        // than 2, then passes the under-80 test with 3 at most 3, giving 4. With 8 zombies, any
        // number of major waves gives 1.
        if (totalZombies < 10) return 1;
        if (totalZombies < 30 && majorWaves <= 1) return 2;
        if (totalZombies < 50 && majorWaves <= 2) return 3;
        if (totalZombies < 80 && majorWaves <= 3) return 4;
        return 5;
    }
} 
