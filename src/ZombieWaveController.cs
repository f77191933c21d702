/*
 * Runs a level's zombie waves from a LevelConfig. StartNextWave advances the wave index and
 * launches SpawnWaveCoroutine, which waits out the wave's delay, starts one spawning coroutine per
 * zombie entry in parallel and waits for all of them. Each spawned zombie's destroy event, and
 * each failed spawn, calls RegisterZombieKilled to lower a per-wave counter. Once the counter
 * reaches zero and spawning has ended, CompleteCurrentWave pays the sun reward, then either
 * signals that all waves are done or starts the next wave, polling first while live zombies
 * remain. Update watches the counter and escalates through recovery stages when it stays unchanged
 * too long.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ZombieWaveController : MonoBehaviour
{
    [Header("管理器引用")]
    [SerializeField] private ZombieManager zombieManager;
    [SerializeField] private SunlightManager sunlightManager;
    
    [Header("波次配置")]
    [Tooltip("拖入关卡配置文件")]
    [SerializeField] private LevelConfig levelConfig;
    
    [Header("波次事件")]
    public UnityEvent<int> onWaveStart;              // 波次开始事件
    public UnityEvent<int> onWaveComplete;           // 波次完成事件
    public UnityEvent<int, int> onZombieSpawned;     // 僵尸生成事件 (波次, 已生成数量)
    public UnityEvent onAllWavesComplete;            // 所有波次完成事件
    public UnityEvent<int, int> onWaveProgress;      // 波次进度事件 (当前波次, 总波次)

    /// <summary>
    /// -1 means no wave has begun; StartNextWave increments before use, so the first wave is index
    /// 0.
    /// </summary>
    private int currentWaveIndex = -1;
    /// <summary>
    /// Set to the wave's full total before the delay starts, so a wave counts as in progress during
    /// its delay whenever its total is above zero.
    /// </summary>
    private int zombiesRemainingInWave = 0;
    private bool isSpawningWave = false;
    private bool isPaused = false;
    private bool wavesStarted = false;
    private Coroutine waveCoroutine;
    /// <summary>
    /// SpawnWaveCoroutine replaces this with a new list each wave, so StopZombieSpawnCoroutines
    /// only reaches the current wave's coroutines.
    /// </summary>
    private List<Coroutine> zombieSpawnCoroutines = new List<Coroutine>(); // 当前波次各类型僵尸的生成协程
    private Coroutine waitForZombiesClearedCoroutine;
    private bool isWaitingForZombiesCleared = false;

    // 僵尸计数安全检查
    private float stuckDetectionTimer = 0f;
    /// <summary>
    /// Compared with seconds summed from Time.deltaTime in Update, counted only while a wave is in
    /// progress and not paused.
    /// </summary>
    private const float STUCK_DETECTION_TIMEOUT = 60f; // 60秒没变化则认为卡住
    private int lastZombiesRemaining = 0;
    /// <summary>
    /// Number of consecutive timeouts with no counter change; AttemptRecovery uses 1 to correct the
    /// count, 2 to force-complete the wave, and 3 or more to restart all waves.
    /// </summary>
    private int stuckCounter = 0;

    // 属性
    public LevelConfig LevelConfig => levelConfig;
    public int CurrentWaveIndex => currentWaveIndex;
    public int TotalWaves => levelConfig != null ? levelConfig.GetTotalWaves() : 0;
    public bool IsWaveInProgress => isSpawningWave || zombiesRemainingInWave > 0;
    /// <summary>
    /// For example, with 3 waves this becomes true once the index is at least 2, nothing is
    /// spawning and the counter is 0.
    /// </summary>
    public bool AllWavesCompleted => wavesStarted && currentWaveIndex >= (TotalWaves - 1) && !IsWaveInProgress;
    public bool IsWaitingForZombiesCleared => isWaitingForZombiesCleared;

    public void OnValidate()
    {
        // 当Inspector中更新关卡配置时触发
        if (levelConfig != null) {
            Debug.Log($"已加载关卡配置: {levelConfig.levelName}, 共{levelConfig.GetTotalWaves()}波");
        }
    }

    /// <summary>
    /// A missing ZombieManager returns early and skips the config lookup below; a missing
    /// SunlightManager only disables sun rewards.
    /// </summary>
    private void Start()
    {
        // 自动查找引用
        if (zombieManager == null) {
            zombieManager = FindObjectOfType<ZombieManager>();
            if (zombieManager == null) {
                Debug.LogError("未找到ZombieManager组件，请确保场景中有ZombieManager");
                return;
            }
        }
        
        if (sunlightManager == null) {
            sunlightManager = FindObjectOfType<SunlightManager>();
            if (sunlightManager == null) {
                Debug.LogWarning("未找到SunlightManager组件，波次阳光奖励将不可用");
            }
        }

        // 自动从关卡管理器获取当前关卡配置（如果未在Inspector中设置）
        if (levelConfig == null) {
            // 尝试从LevelManager获取当前关卡配置
            if (LevelManager.Instance != null && GameManager.Instance != null) {
                // The level index from GameManager selects which config LevelManager returns.
                int currentLevelIndex = GameManager.Instance.GetCurrentLevelIndex();
                levelConfig = LevelManager.Instance.GetLevelConfig(currentLevelIndex);
                
                if (levelConfig != null) {
                    Debug.Log("已从LevelManager自动获取关卡配置：" + levelConfig.levelName);
                } else {
                    Debug.LogWarning("从LevelManager获取关卡配置失败");
                }
            } else {
                Debug.LogWarning("未设置关卡配置文件，请在检查器中拖入配置文件");
            }
        }
    }

    /// <summary>
    /// The win check runs first; it calls WinLevel on each frame the condition holds, and only when
    /// the config asks to win after all waves.
    /// </summary>
    private void Update()
    {
        // 处理胜利条件
        if (wavesStarted && levelConfig && levelConfig.winAfterAllWaves && AllWavesCompleted)
        {
            if (GameManager.Instance != null)
            {
                GameManager.Instance.WinLevel(false);
            }
        }
        
        // 检查僵尸数量变化与卡住检测
        if (IsWaveInProgress && !isPaused)
        {
            // 检查僵尸数量是否变化
            if (lastZombiesRemaining == zombiesRemainingInWave)
            {
                // 数量没变，累计时间
                stuckDetectionTimer += Time.deltaTime;
                
                // 如果超过超时时间，视为卡住
                if (stuckDetectionTimer > STUCK_DETECTION_TIMEOUT)
                {
                    // Each full timeout raises the stage by one, so a counter frozen for 60 s
                    // triggers stage 1 and another 60 s triggers stage 2.
                    stuckCounter++;
                    Debug.LogWarning($"检测到游戏可能卡住: 僵尸数量长时间未变化 ({zombiesRemainingInWave})，尝试恢复...");
                    
                    // 执行强制恢复机制
                    AttemptRecovery();
                    
                    // 重置计时器
                    stuckDetectionTimer = 0f;
                }
            }
            else
            {
                // 数量有变化，更新状态并重置计时器和恢复阶段
                lastZombiesRemaining = zombiesRemainingInWave;
                // Any change in the counter counts as progress and restarts escalation from stage
                // 1.
                stuckDetectionTimer = 0f;
                stuckCounter = 0;
            }
        }
    }
    
    // 设置关卡配置文件的方法
    public void SetLevelConfig(LevelConfig config)
    {
        // The config is locked once waves start; ResetWaves clears wavesStarted and unlocks it.
        if (wavesStarted)
        {
            Debug.LogWarning("波次已经开始，无法更改配置");
            return;
        }
        
        levelConfig = config;
        Debug.Log($"已设置关卡配置: {levelConfig.levelName}, 共{levelConfig.GetTotalWaves()}波");
    }

    // 开始波次
    public void StartWaves()
    {
        if (levelConfig == null)
        {
            Debug.LogError("未设置关卡配置，无法开始波次");
            return;
        }

        if (wavesStarted)
        {
            Debug.Log("波次已经开始");
            return;
        }

        wavesStarted = true;
        // Starting from -1 lets StartNextWave's increment land on wave 0.
        currentWaveIndex = -1;
        
        // 开始第一波
        StartNextWave();
    }

    // 开始下一波僵尸
    public void StartNextWave()
    {
        // Calls are ignored while zombies are spawning, but isSpawningWave is still false during
        // the pre-wave delay, so a call then advances the index and the line below replaces the
        // waiting coroutine.
        if (levelConfig == null || isSpawningWave) return;

        currentWaveIndex++;
        
        // 检查是否已完成所有波次
        if (currentWaveIndex >= levelConfig.waves.Count)
        {
            // Past the last wave the index is left one beyond the final wave.
            onAllWavesComplete?.Invoke();
            return;
        }
        
        // 开始生成当前波次的僵尸
        try {
            if (waveCoroutine != null) StopCoroutine(waveCoroutine);
            waveCoroutine = StartCoroutine(SpawnWaveCoroutine(currentWaveIndex));
        }
        catch (System.Exception e) {
            // Falls back to ForceNextWave, which completes the wave at the newly advanced index
            // and may in turn start the next one.
            Debug.LogError($"启动波次协程时出错: {e.Message}");
            // 发生错误时自动跳转到下一波
            ForceNextWave(false);
        }
    }

    // 暂停或继续波次
    public void PauseWaves(bool pause)
    {
        // Pausing halts the per-zombie spawn loops, the zombie-cleared polling and the stuck
        // timer; a pre-wave WaitForSeconds delay keeps running.
        isPaused = pause;
    }

    // 手动跳过当前波次的延迟
    public void SkipWaveDelay()
    {
        // 只在波次延迟期间跳过：生成开始后或波次结束后不再重新生成
        if (waveCoroutine != null && !isSpawningWave)
        {
            // Non-null waveCoroutine with isSpawningWave false means the wave is still in its
            // delay.
            StopCoroutine(waveCoroutine);
            // This restarts the current wave's coroutine without its delay. The coroutine clears
            // waveCoroutine once spawning ends, so a finished wave is never spawned again.
            waveCoroutine = StartCoroutine(SpawnWaveCoroutine(currentWaveIndex, true));
        }
    }

    // 重置波次（僵尸和计数器）
    public void ResetWaves()
    {
        // 停止协程
        if (waveCoroutine != null)
        {
            // Coroutines are stopped before the state is cleared, so none of them can write to the
            // counters after the reset.
            StopCoroutine(waveCoroutine);
            waveCoroutine = null;
        }
        StopZombieSpawnCoroutines();
        
        // 停止等待僵尸清除的协程
        if (waitForZombiesClearedCoroutine != null) {
            StopCoroutine(waitForZombiesClearedCoroutine);
            waitForZombiesClearedCoroutine = null;
        }
        
        // 清除现有僵尸
        if (zombieManager != null)
        {
            zombieManager.ClearAllZombies();
        }
        
        // 重置计数器
        currentWaveIndex = -1;
        // Counters are cleared after ClearAllZombies, so any kills that call reports are
        // overwritten here.
        zombiesRemainingInWave = 0;
        isSpawningWave = false;
        wavesStarted = false;
        
        // 重置卡住检测
        stuckDetectionTimer = 0f;
        lastZombiesRemaining = 0;
        stuckCounter = 0;
        isWaitingForZombiesCleared = false;
    }

    // 获取波次进度百分比
    public float GetWaveProgressPercentage()
    {
        if (levelConfig == null || TotalWaves == 0) return 0f;
        // Example: at index 1 of 4 waves this returns (1+1)/4 = 0.5; before the first wave the
        // index is -1, giving 0.
        return (float)(currentWaveIndex + 1) / TotalWaves;
    }
    
    // 安全检查：僵尸死亡时减少计数器
    public void RegisterZombieKilled()
    {
        // Reached from each zombie's destroy event and from failed spawns in
        // SpawnZombieTypeCoroutine.
        zombiesRemainingInWave--;
        
        // 安全检查：确保计数不会变为负数
        if (zombiesRemainingInWave < 0) {
            zombiesRemainingInWave = 0;
            Debug.LogWarning("僵尸剩余数量错误地变为负数，已自动修正为0");
            // 计数此前已为0，本波次已经完成（例如强制完成后保留的僵尸），不再重复完成
            return;
        }
        
        Debug.Log($"僵尸被消灭，当前剩余: {zombiesRemainingInWave}");
        
        // 检查波次是否完成 - 使用条件是：数量为0且不再生成
        if (zombiesRemainingInWave <= 0 && !isSpawningWave)
        {
            // While spawning continues, reaching zero does not complete the wave;
            // SpawnWaveCoroutine checks the counter again after all its spawners finish.
            CompleteCurrentWave();
        }
    }
    
    // 强制完成当前波次（调试用）
    public void ForceCompleteWave(bool clearZombies = false)
    {
        // Before the first wave or after the index has passed the last wave, there is nothing to
        // complete.
        if (currentWaveIndex < 0 || currentWaveIndex >= levelConfig.waves.Count)
        {
            return;
        }
        
        Debug.Log($"强制完成当前波次 {currentWaveIndex + 1}, 清除僵尸: {clearZombies}");
        
        // 停止波次生成协程
        if (waveCoroutine != null) 
        { 
            StopCoroutine(waveCoroutine); 
            waveCoroutine = null;
        }
        StopZombieSpawnCoroutines();
        
        // 如果需要，清除所有僵尸
        if (clearZombies && zombieManager != null)
        {
            zombieManager.ClearAllZombies();
        }
        
        // 计数器清零，确保不会有残留计数问题
        isSpawningWave = false;
        // The counter is zeroed so that late deaths of kept zombies hit the negative-count branch
        // in RegisterZombieKilled instead of completing the wave again.
        zombiesRemainingInWave = 0;
        
        CompleteCurrentWave();
    }
    
    // 强制进入下一波次（调试用）
    public void ForceNextWave(bool clearZombies = false)
    {
        Debug.Log($"强制进入下一波次, 清除僵尸: {clearZombies}");
        
        // 如果正在等待僵尸清除，停止该协程
        if (isWaitingForZombiesCleared && waitForZombiesClearedCoroutine != null)
        {
            // Stopped so the poller cannot call StartNextWave alongside the one that
            // ForceCompleteWave triggers.
            StopCoroutine(waitForZombiesClearedCoroutine);
            isWaitingForZombiesCleared = false;
        }
        
        ForceCompleteWave(clearZombies);
    }

    // 停止当前波次各类型僵尸的生成协程
    private void StopZombieSpawnCoroutines()
    {
        foreach (var coroutine in zombieSpawnCoroutines)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }
    }

    // 卡住时的恢复机制
    private void AttemptRecovery()
    {
        // 获取实际僵尸数量
        int actualZombies = 0;
        // The live zombie count from the manager is the reference that the internal counter is
        // checked against.
        if (zombieManager != null) { actualZombies = zombieManager.GetAllActiveZombies().Count; }

        Debug.Log($"尝试恢复: 当前波次={currentWaveIndex + 1}, 内部计数={zombiesRemainingInWave}, 实际僵尸数量={actualZombies}");
        
        // 第一次恢复尝试：修正内部计数器
        if (stuckCounter == 1)
        {
            // Stage 1 example: internal counter 5, live zombies 0, so the counter becomes 0 and
            // the wave completes if spawning has ended.
            zombiesRemainingInWave = actualZombies;
            // 修正本身不算进展，仍卡住时下次进入第二阶段
            lastZombiesRemaining = actualZombies;
            Debug.Log($"已修正僵尸计数为实际数量: {actualZombies}");
            
            // 检查是否已经完成
            if (zombiesRemainingInWave <= 0 && !isSpawningWave)
            {
                CompleteCurrentWave();
                return;
            }
        }
        // 第二次恢复尝试：强制完成波次但保留僵尸
        else if (stuckCounter == 2)
        {
            Debug.LogWarning("游戏可能卡住，强制完成当前波次，但保留僵尸");
            // Stage 2 keeps live zombies and sets the counter to 0, so completion may still wait
            // on WaitForZombiesClearedCoroutine.
            ForceCompleteWave(false);
        }
        // 第三次及以后的尝试：完全重置系统
        else
        {
            Debug.LogWarning("游戏多次卡住，尝试重置波次系统...");
            // Stage 3 restarts from the first wave; ResetWaves also zeroes stuckCounter.
            ResetWaves();
            StartWaves();
        }
    }

    /// <summary>
    /// skipDelay is true only when SkipWaveDelay restarts a wave that is still in its delay.
    /// </summary>
    private IEnumerator SpawnWaveCoroutine(int waveIndex, bool skipDelay = false)
    {
        if (waveIndex < 0)
        {
            yield break;
        }

        // 如果已经是最后一波，不再生成新波次
        if (waveIndex >= levelConfig.waves.Count) {
            yield break;
        }

        LevelConfig.WaveData wave = levelConfig.waves[waveIndex];

        // 计算本波次要生成的僵尸总数
        int totalZombiesInWave = levelConfig.GetZombieCountInWave(waveIndex);
        
        // 设置僵尸计数 - 立即设置为总数，避免提前显示胜利
        zombiesRemainingInWave = totalZombiesInWave;
        // Syncing the last-seen value keeps the stuck detector from treating the new total as a
        // change.
        lastZombiesRemaining = zombiesRemainingInWave;
        // 新波次开始是一次进展，卡住恢复从第一阶段重新开始
        stuckCounter = 0;
        
        // 等待波次开始前的延迟
        if (!skipDelay && wave.delayBeforeWave > 0)
        {
            yield return new WaitForSeconds(wave.delayBeforeWave);
        }

        // Set only after the delay, so StartNextWave and SkipWaveDelay still act during the delay.
        isSpawningWave = true;
        
        // 触发波次开始事件
        onWaveStart?.Invoke(waveIndex);
        onWaveProgress?.Invoke(waveIndex + 1, TotalWaves);
        
        // 是否是特殊的一大波僵尸
        if (wave.isMajorWave)
        {
            Debug.Log("一大波僵尸即将来袭！");
        }
        
        // 生成每种僵尸
        zombieSpawnCoroutines = new List<Coroutine>();
        // Because StartCoroutine runs each spawner up to its first yield, the value passed to a
        // later entry includes zombies earlier entries spawned before yielding, which shifts its
        // row rotation.
        int zombiesSpawned = 0;
        
        try {
            foreach (var zombieData in wave.zombies)
            {
                // Each entry's spawner is started in turn but runs concurrently with the others;
                // the callback counts successful spawns for onZombieSpawned.
                zombieSpawnCoroutines.Add(StartCoroutine(SpawnZombieTypeCoroutine(
                    waveIndex, 
                    zombieData,
                    zombiesSpawned,
                    () =>
                    {
                        zombiesSpawned++;
                        onZombieSpawned?.Invoke(waveIndex, zombiesSpawned);
                    })));
            }
        }
        catch (System.Exception e) {
            Debug.LogError($"生成僵尸协程时发生错误: {e.Message}");
            
            // 中断所有协程
            StopZombieSpawnCoroutines();
            
            // 重置状态
            isSpawningWave = false;
            yield break;
        }
        
        // 等待所有僵尸类型都生成完毕
        foreach (var coroutine in zombieSpawnCoroutines)
        {
            if (coroutine != null)
            {
                // Yielding on a Coroutine waits until it finishes, so this waits for the slowest
                // spawner.
                yield return coroutine;
            }
        }
        
        isSpawningWave = false;
        // Clearing this makes SkipWaveDelay a no-op for a wave that has finished spawning.
        waveCoroutine = null;
        
        // 确保最后一波所有僵尸都被处理后才认为波次完成
        // 使用条件 zombiesRemainingInWave <= 0 而不是 isSpawningWave == false
        if (zombiesRemainingInWave <= 0)
        {
            // Covers waves whose zombies all died or failed before spawning ended, since
            // RegisterZombieKilled skipped completion while isSpawningWave was true.
            CompleteCurrentWave();
        }
    }
    
    private IEnumerator SpawnZombieTypeCoroutine(int waveIndex, LevelConfig.ZombieSpawnData zombieData, int zombiesAlreadySpawned, System.Action onSpawned)
    {
        // An empty type name spawns nothing and leaves its count in the wave total uncounted down.
        if (string.IsNullOrEmpty(zombieData.zombieType))
        {
            Debug.LogWarning($"波次 {waveIndex} 中存在无效的僵尸类型");
            yield break;
        }

        for (int i = 0; i < zombieData.count; i++)
        {
            // 检查是否暂停
            while (isPaused)
            {
                yield return null;
            }

            // 确定生成行
            int row;
            if (zombieData.randomRowsOnly)
            {
                // Random.Range with ints excludes the upper bound, so +1 makes maxRow reachable:
                // minRow 1, maxRow 3 gives rows 1 to 3.
                row = Random.Range(zombieData.minRow, zombieData.maxRow + 1);
            }
            else
            {
                // 确保在指定范围内均匀分布
                int rowRange = zombieData.maxRow - zombieData.minRow + 1;
                // Example: minRow 0, maxRow 4 gives rowRange 5; with 2 already spawned and i = 4,
                // (2+4) % 5 = 1, so row 1.
                row = zombieData.minRow + ((zombiesAlreadySpawned + i) % rowRange);
            }

            // 生成僵尸
            BaseZombie zombie = null;
            try {
                zombie = zombieManager.SpawnZombieInRow(zombieData.zombieType, row);
                if (zombie != null)
                {
                    // 监听僵尸死亡事件
                    zombie.OnZombieDestroyed -= RegisterZombieKilled;
                    zombie.OnZombieDestroyed += RegisterZombieKilled;
                    
                    // 通知外部僵尸已生成
                    onSpawned?.Invoke();
                }
                else
                {
                    // A failed spawn is counted as a kill so the wave total can still reach zero.
                    Debug.LogError($"无法生成僵尸类型: {zombieData.zombieType}");
                    
                    // 如果生成失败，需要减少计数器
                    // 否则计数器会永远等待一个不存在的僵尸
                    RegisterZombieKilled();
                }
            }
            catch (System.Exception e) {
                Debug.LogError($"生成僵尸时异常: {e.Message}");
                
                // 如果生成失败，需要减少计数器
                RegisterZombieKilled();
            }
            
            // 每个僵尸之间的生成间隔
            if (i < zombieData.count - 1 && zombieData.spawnInterval > 0)
            {
                // No wait follows the last zombie of an entry, so the spawner ends right after it.
                yield return new WaitForSeconds(zombieData.spawnInterval);
            }
        }
    }

    private void CompleteCurrentWave()
    {
        // Guards against completion before the first wave or once the index has passed the last
        // wave.
        if (currentWaveIndex < 0 || currentWaveIndex >= levelConfig.waves.Count) 
        {
            return;
        }

        // 触发波次完成事件
        onWaveComplete?.Invoke(currentWaveIndex);

        // 处理波次阳光奖励
        LevelConfig.WaveData wave = levelConfig.waves[currentWaveIndex];
        // The reward goes only to a found SunlightManager and only when it is positive.
        if (wave.sunReward > 0 && sunlightManager != null)
        {
            sunlightManager.AddSunlight(wave.sunReward);
        }
        
        // 如果是最后一波，直接完成游戏
        if (currentWaveIndex >= levelConfig.waves.Count - 1)
        {
            // The last wave never starts a next wave; Update handles the win from
            // AllWavesCompleted.
            onAllWavesComplete?.Invoke();
            return;
        }
        
        // 检查是否有僵尸存活，只有当没有僵尸时才准备下一波
        if (AreAllZombiesCleared())
        {
            StartNextWave();
        }
        else
        {
            // 停止之前可能存在的等待协程
            if (waitForZombiesClearedCoroutine != null) {
                // Only one poller runs at a time; an older one is stopped before a new one starts.
                StopCoroutine(waitForZombiesClearedCoroutine);
            }
            
            // 启动新的等待协程
            waitForZombiesClearedCoroutine = StartCoroutine(WaitForZombiesClearedCoroutine());
        }
    }
    
    // 检查是否所有僵尸都已被清除
    private bool AreAllZombiesCleared()
    {
        // Without a manager the field counts as cleared, so the next wave starts immediately.
        if (zombieManager == null) return true;
        
        // 使用僵尸管理器的GetAllActiveZombies()方法检查所有僵尸
        return zombieManager.GetAllActiveZombies().Count <= 0;
    }
    
    // 等待所有僵尸被清除的协程
    private IEnumerator WaitForZombiesClearedCoroutine()
    {
        // Exposed through IsWaitingForZombiesCleared and checked by ForceNextWave before it stops
        // this coroutine.
        isWaitingForZombiesCleared = true;
        Debug.Log("等待所有僵尸被消灭后再开始下一波...");
        
        // 发送等待状态事件
        onWaveProgress?.Invoke(currentWaveIndex + 1, TotalWaves);
        
        // Checks the live zombies once a second, not the internal counter, so zombies kept by a
        // forced completion still hold back the next wave.
        while (!AreAllZombiesCleared())
        {
            // 等待1秒钟再次检查
            yield return new WaitForSeconds(1.0f);
            
            // 输出调试信息
            if (zombieManager != null)
            {
                List<BaseZombie> activeZombies = zombieManager.GetAllActiveZombies();
                Debug.Log($"当前还有 {activeZombies.Count} 个僵尸存活，继续等待...");
            }
            
            // 检查是否暂停
            while (isPaused)
            {
                // A pause holds the poller here after the one-second wait and before the next
                // check.
                yield return null;
            }
        }
        
        Debug.Log("所有僵尸已被消灭，开始下一波！");
        // Cleared before StartNextWave so the flag is already false when the new wave begins.
        isWaitingForZombiesCleared = false;
        
        // 开始下一波
        StartNextWave();
    }
}
