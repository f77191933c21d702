/*
 * Plays background music and sound effects for the whole game from one object that survives scene
 * loads. On start it fills two name-keyed clip tables from Resources and builds a looping music
 * source and a pool of effect sources on the same GameObject. It then picks music for the active
 * scene through AudioPresets.SceneMusicMapping, and again on each scene load while automatic
 * switching is on. A music change either switches at once or cross-fades through a temporary
 * source that a coroutine hands back to musicSource; crossFadeCoroutine, crossFadeSource and
 * crossFadeVolume are shared by that coroutine, StopCrossFade and the volume setters. Effect calls
 * pass through a per-name cooldown window, counted down in Update, during which repeats play
 * quieter and are capped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later instances destroy their own GameObject in Awake, so
    /// this remains the one that holds the clip tables and sources.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [Header("音频分类设置")]
    [SerializeField] private AudioCategory musicCategory = new AudioCategory { categoryName = "Music" };
    [SerializeField] private AudioCategory sfxCategory = new AudioCategory { categoryName = "SFX" };
    
    [Header("音源设置")]
    [SerializeField] private AudioSource musicSource;
    /// <summary>
    /// Read only in InitializeAudioManager, so changing it afterwards adds or removes no sources.
    /// </summary>
    [SerializeField] private int sfxSourcesPoolSize = 5; // 音效播放器池大小
    
    [Header("场景音乐设置")]
    [SerializeField] private bool autoChangeSceneMusic = true; // 是否自动根据场景切换音乐
    [SerializeField] private float sceneMusicCrossFadeTime = 1.5f; // 场景音乐交叉淡入淡出时间
    
    [Header("音效重复播放设置")]
    [SerializeField] private bool enableSFXCooldown = true; // 是否启用音效冷却机制
    /// <summary>
    /// Seconds of unscaled time after a first play during which further plays of the same name
    /// count as repeats; customSFXCooldowns overrides it per name.
    /// </summary>
    [SerializeField] private float defaultSFXCooldown = 0.1f; // 默认音效冷却时间
    [SerializeField] private float repeatedSFXVolumeMultiplier = 0.7f; // 重复音效音量倍数
    /// <summary>
    /// Caps plays per window, the first play included: with 3, the first play and two quieter
    /// repeats sound, and further calls are dropped until the window ends.
    /// </summary>
    [SerializeField] private int maxRepeatedSFXCount = 3; // 最大重复播放次数
    
    // 音频存储
    private Dictionary<string, AudioClip> musicClips = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> sfxClips = new Dictionary<string, AudioClip>();
    
    // 音效冷却管理
    private Dictionary<string, float> sfxCooldowns = new Dictionary<string, float>();
    /// <summary>
    /// Counts plays so far in the current window, the first included; it is removed together with
    /// the matching sfxCooldowns entry.
    /// </summary>
    private Dictionary<string, int> sfxRepeatCount = new Dictionary<string, int>();
    /// <summary>
    /// Per-name times from SetSFXCooldown, read only when a window opens.
    /// </summary>
    private Dictionary<string, float> customSFXCooldowns = new Dictionary<string, float>();
    
    // 音效播放器池
    private List<AudioSource> sfxSources = new List<AudioSource>();
    
    // 正在进行的音乐交叉淡入淡出
    private Coroutine crossFadeCoroutine;
    /// <summary>
    /// Temporary source of the running fade, kept so StopCrossFade can destroy it if the fade is
    /// cut short.
    /// </summary>
    private AudioSource crossFadeSource;
    /// <summary>
    /// The full music volume the running fade scales from and ends at. The volume setters rewrite
    /// it, so a change made mid-fade takes effect on the next frame.
    /// </summary>
    private float crossFadeVolume;
    
    // 当前场景名称
    private string currentSceneName;
    
    // Resources路径常量
    private const string AudioResourcePath = "Audio";
    /// <summary>
    /// Clips load from Resources/Audio/Music and Resources/Audio/Sounds, and each clip's asset name
    /// becomes its key.
    /// </summary>
    private const string MusicFolderName = "Music";
    private const string SFXFolderName = "Sounds";
    
    [System.Serializable]
    public class AudioCategory
    {
        public string categoryName;
        public float volume = 1f;
        public bool isMuted;
    }

    void Awake()
    {
        // The check runs before initialization, so a duplicate destroys its whole GameObject,
        // together with any other components on it, without loading clips or subscribing.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeAudioManager();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    // 初始化音频管理器
    private void InitializeAudioManager()
    {
        // 创建音乐源（如果未在Inspector中指定）
        if (musicSource == null)
        {
            // Only an added source is set to loop here; a source assigned in the Inspector keeps
            // its own loop and playOnAwake settings.
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.playOnAwake = false;
        }
        
        // 创建音效源池
        for (int i = 0; i < sfxSourcesPoolSize; i++)
        {
            AudioSource sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
            sfxSources.Add(sfxSource);
        }
        
        // 预加载音频
        LoadAllAudioClips();
        
        // 订阅场景加载事件
        SceneManager.sceneLoaded += OnSceneLoaded;
        
        // 获取当前场景
        currentSceneName = SceneManager.GetActiveScene().name;
        
        // 播放场景音乐
        if (autoChangeSceneMusic)
        {
            // A fade time of 0 switches at once. If sceneLoaded also reports this starting scene,
            // PlaySceneMusic finds the same clip already set and does not restart it.
            PlaySceneMusic(currentSceneName, 0f);
        }
    }
    
    private void OnDestroy()
    {
        // Duplicates that never subscribed also run this; removing a handler that was never added
        // does nothing.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
    
    // 场景加载完成事件处理
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        currentSceneName = scene.name;
        
        // 如果启用了自动场景音乐切换，播放对应的场景音乐
        if (autoChangeSceneMusic)
        {
            // This only fades if music is already playing; otherwise PlayMusic starts the new clip
            // at once.
            PlaySceneMusic(currentSceneName, sceneMusicCrossFadeTime);
        }
    }
    
    // 使用Resources.LoadAll预加载音频
    private void LoadAllAudioClips()
    {
        LoadAudioClipsFromFolder(AudioResourcePath + "/" + MusicFolderName, musicClips);
        LoadAudioClipsFromFolder(AudioResourcePath + "/" + SFXFolderName, sfxClips);
        
        Debug.Log($"音频管理器初始化完成: 加载了 {musicClips.Count} 个音乐和 {sfxClips.Count} 个音效");
    }
    
    private void LoadAudioClipsFromFolder(string folderPath, Dictionary<string, AudioClip> clipsDictionary)
    {
        // 加载指定目录下的所有AudioClip资源
        AudioClip[] clips = Resources.LoadAll<AudioClip>(folderPath);
        
        // 将加载的音频片段存入字典
        foreach (AudioClip clip in clips)
        {
            // On a name clash the first clip returned by LoadAll is kept and later ones are
            // skipped. Music and effects use separate tables, so the same name may appear in both.
            if (!clipsDictionary.ContainsKey(clip.name))
            {
                clipsDictionary.Add(clip.name, clip);
                Debug.Log($"已加载音频: {clip.name} 从路径: {folderPath}");
            }
            else
            {
                Debug.LogWarning($"重复的音频名称: {clip.name} 在路径: {folderPath}");
            }
        }
    }
    
    // 更新音效冷却计时器
    private void Update()
    {
        // Timers run on unscaled time, so windows still expire while Time.timeScale is 0.
        if (enableSFXCooldown)
        {
            // 更新所有音效冷却时间
            List<string> keysToRemove = new List<string>();
            // The keys are copied first so the dictionary can be written to inside the loop;
            // expired keys are collected and removed afterwards.
            foreach (var key in new List<string>(sfxCooldowns.Keys))
            {
                sfxCooldowns[key] -= Time.unscaledDeltaTime;
                // Example: a 0.1 s window with 0.04 s frames holds 0.06, then 0.02, then drops out
                // on the third Update. A window of 0 ends on the next Update.
                if (sfxCooldowns[key] <= 0f)
                {
                    keysToRemove.Add(key);
                }
            }
            
            // 移除已冷却完成的音效
            foreach (string key in keysToRemove)
            {
                sfxCooldowns.Remove(key);
                // Removing the window and its count together makes the next call a full-volume
                // first play.
                if (sfxRepeatCount.ContainsKey(key))
                {
                    sfxRepeatCount.Remove(key);
                }
            }
        }
    }
    
    // ===================== 场景音乐管理 =====================
    
    /// <summary>
    /// 根据场景播放对应的音乐
    /// </summary>
    /// <param name="sceneName">场景名称</param>
    /// <param name="fadeTime">淡入淡出时间</param>
    public void PlaySceneMusic(string sceneName, float fadeTime = 1.5f)
    {
        // 从全局场景音乐映射中获取音乐名称
        string musicName = AudioPresets.SceneMusicMapping.GetMusicForScene(sceneName);
        
        // 如果找到了音乐，并且当前没有播放相同的音乐
        if (!string.IsNullOrEmpty(musicName))
        {
            // musicSource.clip only changes when a cross-fade finishes, so during a fade this
            // compares against the outgoing clip. A scene with no mapped name leaves the current
            // music playing.
            if (musicSource.clip == null || musicSource.clip.name != musicName)
            {
                PlayMusic(musicName, fadeTime);
                Debug.Log($"为场景 '{sceneName}' 播放音乐: '{musicName}'");
            }
        }
    }

    /// <summary>
    /// 播放当前场景的音乐
    /// </summary>
    /// <param name="fadeTime">淡入淡出时间</param>
    public void PlayCurrentSceneMusic(float fadeTime = 1.5f)
    {
        // currentSceneName is set at start and on every scene load, whether or not automatic
        // switching is on.
        PlaySceneMusic(currentSceneName, fadeTime);
    }
    
    /// <summary>
    /// 设置是否自动根据场景切换音乐
    /// </summary>
    public void SetAutoChangeSceneMusic(bool autoChange)
    {
        // Takes effect from the next scene load; the music playing now is left as it is.
        autoChangeSceneMusic = autoChange;
        Debug.Log($"自动场景音乐切换已{(autoChange ? "启用" : "禁用")}");
    }
    
    /// <summary>
    /// 为指定场景设置音乐
    /// </summary>
    /// <param name="sceneName">场景名称</param>
    /// <param name="musicName">音乐名称</param>
    public void SetMusicForScene(string sceneName, string musicName)
    {
        // Only the names of loaded music can be stored in the mapping; unknown names are refused
        // with a warning.
        if (HasMusic(musicName))
        {
            // 使用全局场景音乐映射类保存设置
            AudioPresets.SceneMusicMapping.SetMusicForScene(sceneName, musicName);
            Debug.Log($"为场景 '{sceneName}' 设置音乐: '{musicName}'");
            
            // 如果设置的是当前场景，则立即应用
            if (sceneName == currentSceneName && autoChangeSceneMusic)
            {
                // Calls PlayMusic directly, without PlaySceneMusic's same-clip check, so the clip
                // plays even when it is already on.
                PlayMusic(musicName, sceneMusicCrossFadeTime);
            }
        }
        else
        {
            Debug.LogWarning($"未找到音乐: '{musicName}', 无法为场景 '{sceneName}' 设置音乐");
        }
    }
    
    /// <summary>
    /// 播放关卡音乐（根据关卡配置中的设置）
    /// </summary>
    /// <param name="levelConfig">关卡配置</param>
    /// <param name="fadeTime">淡入淡出时间</param>
    public void PlayLevelMusic(LevelConfig levelConfig, float fadeTime = 1.5f)
    {
        if (levelConfig != null && !string.IsNullOrEmpty(levelConfig.levelMusicName))
        {
            // 检查音乐是否已加载
            if (musicClips.TryGetValue(levelConfig.levelMusicName, out AudioClip musicClip))
            {
                // Cutting off a running fade first restores musicSource's volume, so the isPlaying
                // check and volume logic below see a settled source.
                StopCrossFade();
                
                // 如果需要淡入淡出效果
                if (fadeTime > 0 && musicSource.isPlaying)
                {
                    // The fade ends at the volume the music had before it, so
                    // levelConfig.musicVolume is applied only on the direct path below.
                    crossFadeCoroutine = StartCoroutine(CrossFadeMusic(musicClip, fadeTime));
                }
                else
                {
                    musicSource.clip = musicClip;
                    // Example: a music volume of 0.8 and a level musicVolume of 0.5 give 0.4; mute
                    // gives 0 regardless.
                    musicSource.volume = musicCategory.isMuted ? 0f : musicCategory.volume * levelConfig.musicVolume;
                    musicSource.Play();
                }
                
                Debug.Log($"播放关卡音乐: {levelConfig.levelMusicName}, 音量: {levelConfig.musicVolume}");
            }
            else
            {
                Debug.LogWarning($"未找到关卡指定的音乐: {levelConfig.levelMusicName}");
            }
        }
        else
        {
            Debug.LogWarning("关卡未指定音乐名称或关卡配置为空");
        }
    }

    // ===================== 音乐管理 =====================

    public void PlayMusic(string musicName, float fadeInTime = 0f)
    {
        // An unknown name only logs a warning, and whatever is playing continues.
        if (musicClips.TryGetValue(musicName, out AudioClip clip))
        {
            StopCrossFade();
            
            // 如果需要淡入淡出效果
            if (fadeInTime > 0 && musicSource.isPlaying)
            {
                // A fade needs both a positive time and music that is playing. Otherwise,
                // including when music is paused or stopped, the new clip starts at once at the
                // category volume.
                crossFadeCoroutine = StartCoroutine(CrossFadeMusic(clip, fadeInTime));
            }
            else
            {
                musicSource.clip = clip;
                musicSource.volume = musicCategory.isMuted ? 0f : musicCategory.volume;
                musicSource.Play();
            }
            
            Debug.Log($"播放音乐: {musicName}");
        }
        else
        {
            Debug.LogWarning($"未找到音乐: {musicName}");
        }
    }

    /// <summary>
    /// Stops a cross-fade that is still running, drops its temporary source and gives the music
    /// back the volume the fade started from, so a new change starts from a whole volume.
    /// </summary>
    private void StopCrossFade()
    {
        if (crossFadeCoroutine != null)
        {
            StopCoroutine(crossFadeCoroutine);
            crossFadeCoroutine = null;
            Destroy(crossFadeSource);
            musicSource.volume = crossFadeVolume;
        }
    }

    /// <summary>
    /// The new clip plays on a temporary source while the old one fades out. Afterwards,
    /// musicSource takes over the new clip at the temporary source's playback position, so the
    /// handover does not restart the track. Volume or mute changes during the fade set the volume
    /// it ends at.
    /// </summary>
    private System.Collections.IEnumerator CrossFadeMusic(AudioClip newClip, float fadeTime)
    {
        // Captured once. The per-frame volumes and the final volume read this field rather than a
        // local copy, so volume or mute changes during the fade reach them.
        crossFadeVolume = musicSource.volume;
        
        // 创建临时音源实现交叉淡入淡出
        AudioSource tempSource = gameObject.AddComponent<AudioSource>();
        crossFadeSource = tempSource;
        tempSource.clip = newClip;
        tempSource.volume = 0f;
        tempSource.loop = true;
        // The new clip starts from its beginning, silent, alongside the outgoing music.
        tempSource.Play();
        
        // 逐渐减小原始音乐音量，增大新音乐音量
        float timer = 0f;
        while (timer < fadeTime)
        {
            // Scaled time: while Time.timeScale is 0 the timer does not advance and the fade holds
            // where it is.
            timer += Time.deltaTime;
            // Example: with fadeTime 1.5 and timer 0.75 this is 0.5, so at a full volume of 0.8
            // both sources play at 0.4.
            float normalizedTime = timer / fadeTime;
            
            // 原始音乐逐渐减小音量
            musicSource.volume = crossFadeVolume * (1 - normalizedTime);
            // 新音乐逐渐增大音量
            tempSource.volume = crossFadeVolume * normalizedTime;
            
            yield return null;
        }
        
        // 淡入淡出完成后，停止旧音乐并使用新的音源
        float newSourceTime = tempSource.time; // 记录新音轨当前播放位置
        
        // 配置新音源
        musicSource.clip = newClip;
        musicSource.volume = crossFadeVolume;
        musicSource.time = newSourceTime; // 保持音乐连贯性
        musicSource.Play();
        
        // 清理临时音源
        Destroy(tempSource);
        // Clearing the handle tells StopCrossFade there is no fade left to undo.
        crossFadeCoroutine = null;
    }

    public void StopMusic(float fadeOutTime = 0f)
    {
        // A time of 0 or less stops the music at once.
        if (fadeOutTime > 0)
        {
            StartCoroutine(FadeOutMusic(fadeOutTime));
        }
        else
        {
            musicSource.Stop();
        }
    }
    
    private System.Collections.IEnumerator FadeOutMusic(float fadeTime)
    {
        float startVolume = musicSource.volume;
        float timer = 0f;
        
        while (timer < fadeTime)
        {
            timer += Time.deltaTime;
            // Example: a start volume of 0.8, fadeTime 2 and timer 0.5 give 0.6.
            musicSource.volume = startVolume * (1f - (timer / fadeTime));
            yield return null;
        }
        
        musicSource.Stop();
        musicSource.volume = startVolume; // 恢复原音量以备后续使用
    }

    public void PauseMusic()
    {
        // Pausing keeps the playback position, so ResumeMusic's UnPause continues from there.
        if (musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }

    public void ResumeMusic()
    {
        if (!musicSource.isPlaying)
        {
            musicSource.UnPause();
        }
    }

    public void SetMusicVolume(float volume)
    {
        musicCategory.volume = Mathf.Clamp01(volume);
        // While muted, only the stored volume changes; the new value is heard on unmute.
        if (!musicCategory.isMuted)
        {
            musicSource.volume = musicCategory.volume;
        }
        // Keeps a running fade's target in step: unmuted it ends at the new volume, muted it ends
        // at silence.
        crossFadeVolume = musicCategory.isMuted ? 0f : musicCategory.volume;
    }

    public void ToggleMusicMute()
    {
        musicCategory.isMuted = !musicCategory.isMuted;
        musicSource.volume = musicCategory.isMuted ? 0f : musicCategory.volume;
        // A running fade picks up the new level on its next frame and ends at it.
        crossFadeVolume = musicSource.volume;
    }

    // ===================== 音效管理 =====================

    public void PlaySFX(string sfxName)
    {
        if (!sfxClips.TryGetValue(sfxName, out AudioClip clip))
        {
            Debug.LogWarning($"未找到音效: {sfxName}");
            return;
        }
        
        // 检查冷却时间
        if (enableSFXCooldown && sfxCooldowns.ContainsKey(sfxName))
        {
            // A name already in its window takes the repeat path, which neither restarts nor
            // extends the window, so the window runs from the first play.
            HandleRepeatedSFX(sfxName, clip);
            return;
        }
        
        AudioSource availableSource = GetAvailableSFXSource();
        availableSource.clip = clip;
        // This volume holds for this play only; SetSFXVolume and ToggleSFXMute later overwrite it
        // on every pooled source, playing or not.
        availableSource.volume = sfxCategory.isMuted ? 0f : sfxCategory.volume;
        availableSource.Play();
        
        // 设置音效冷却时间
        if (enableSFXCooldown)
        {
            // Opens the window and counts this play as the first; a custom time of 0 closes the
            // window on the next Update.
            sfxCooldowns[sfxName] = customSFXCooldowns.ContainsKey(sfxName) ? customSFXCooldowns[sfxName] : defaultSFXCooldown;
            sfxRepeatCount[sfxName] = 1;
        }
        
        Debug.Log($"播放音效: {sfxName}");
    }
    
    // 处理重复音效播放
    private void HandleRepeatedSFX(string sfxName, AudioClip clip)
    {
        // Example with max 3, multiplier 0.7 and volume 1: the first play is at 1.0. The next call
        // finds count 1 and plays at 0.7, the one after finds 2 and plays at 0.49, and later calls
        // find 3 and are dropped until the window ends.
        int currentCount = sfxRepeatCount.ContainsKey(sfxName) ? sfxRepeatCount[sfxName] : 0;
        
        // 如果已达到最大重复次数，跳过播放
        if (currentCount >= maxRepeatedSFXCount)
        {
            return;
        }
        
        // 增加重复计数
        sfxRepeatCount[sfxName] = currentCount + 1;
        
        // 计算重复音效的音量（逐渐降低）
        float volume = sfxCategory.volume;
        if (!sfxCategory.isMuted)
        {
            // The exponent is the count before this play, so the first repeat is already scaled
            // once.
            volume *= Mathf.Pow(repeatedSFXVolumeMultiplier, currentCount);
        }
        else
        {
            volume = 0f;
        }
        
        // Repeats draw from the same pool as first plays, so when every source is busy they take
        // one over.
        AudioSource availableSource = GetAvailableSFXSource();
        availableSource.clip = clip;
        availableSource.volume = volume;
        availableSource.Play();
        
        Debug.Log($"重复播放音效: {sfxName} (第{currentCount + 1}次) 音量: {volume}");
    }

    public void PlaySFXAtPosition(string sfxName, Vector3 position)
    {
        if (!sfxClips.TryGetValue(sfxName, out AudioClip clip))
        {
            Debug.LogWarning($"未找到音效: {sfxName}");
            return;
        }
        
        // 检查冷却时间
        if (enableSFXCooldown && sfxCooldowns.ContainsKey(sfxName))
        {
            HandleRepeatedSFXAtPosition(sfxName, clip, position);
            return;
        }
        
        // 对于位置音效，我们直接使用AudioSource.PlayClipAtPoint
        float volume = sfxCategory.isMuted ? 0f : sfxCategory.volume;
        // PlayClipAtPoint plays through a temporary object of its own rather than the pool, so
        // later SetSFXVolume or ToggleSFXMute calls don't reach a sound already playing.
        AudioSource.PlayClipAtPoint(clip, position, volume);
        
        // 设置音效冷却时间
        if (enableSFXCooldown)
        {
            // Shares sfxCooldowns and sfxRepeatCount with PlaySFX, so one window and count cover
            // both positioned and unpositioned plays of a name.
            sfxCooldowns[sfxName] = customSFXCooldowns.ContainsKey(sfxName) ? customSFXCooldowns[sfxName] : defaultSFXCooldown;
            sfxRepeatCount[sfxName] = 1;
        }
        
        Debug.Log($"在位置 {position} 播放音效: {sfxName}");
    }
    
    // 处理位置音效的重复播放
    private void HandleRepeatedSFXAtPosition(string sfxName, AudioClip clip, Vector3 position)
    {
        // Uses the same counting and volume rule as HandleRepeatedSFX, but plays at the given
        // position.
        int currentCount = sfxRepeatCount.ContainsKey(sfxName) ? sfxRepeatCount[sfxName] : 0;
        
        // 如果已达到最大重复次数，跳过播放
        if (currentCount >= maxRepeatedSFXCount)
        {
            return;
        }
        
        // 增加重复计数
        sfxRepeatCount[sfxName] = currentCount + 1;
        
        // 计算重复音效的音量（逐渐降低）
        float volume = sfxCategory.volume;
        if (!sfxCategory.isMuted)
        {
            volume *= Mathf.Pow(repeatedSFXVolumeMultiplier, currentCount);
        }
        else
        {
            volume = 0f;
        }
        
        AudioSource.PlayClipAtPoint(clip, position, volume);
        Debug.Log($"在位置 {position} 重复播放音效: {sfxName} (第{currentCount + 1}次) 音量: {volume}");
    }

    /// <summary>
    /// Returns the first idle source in list order. When every source is busy, the first one is
    /// handed back, and the caller's Play cuts off its current sound. With an empty pool the
    /// indexing throws.
    /// </summary>
    private AudioSource GetAvailableSFXSource()
    {
        // 查找未播放的音效源
        foreach (var source in sfxSources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }
        
        // 如果没有可用的音效源，则重用最早的音效源
        return sfxSources[0];
    }

    public void SetSFXVolume(float volume)
    {
        // Pooled sources playing reduced-volume repeats are also set to the full category volume.
        sfxCategory.volume = Mathf.Clamp01(volume);
        if (!sfxCategory.isMuted)
        {
            foreach (var source in sfxSources)
            {
                source.volume = sfxCategory.volume;
            }
        }
    }

    public void ToggleSFXMute()
    {
        sfxCategory.isMuted = !sfxCategory.isMuted;
        float volume = sfxCategory.isMuted ? 0f : sfxCategory.volume;
        
        foreach (var source in sfxSources)
        {
            source.volume = volume;
        }
    }
    
    // ===================== 音效冷却管理 =====================
    
    /// <summary>
    /// 设置指定音效的冷却时间
    /// </summary>
    /// <param name="sfxName">音效名称</param>
    /// <param name="cooldownTime">冷却时间（秒）</param>
    public void SetSFXCooldown(string sfxName, float cooldownTime)
    {
        if (HasSFX(sfxName))
        {
            // Negative times become 0. The value is used from the next first play, while a window
            // already open keeps its time.
            customSFXCooldowns[sfxName] = Mathf.Max(0f, cooldownTime);
            Debug.Log($"设置音效 '{sfxName}' 的冷却时间为: {cooldownTime}秒");
        }
        else
        {
            Debug.LogWarning($"未找到音效: {sfxName}, 无法设置冷却时间");
        }
    }
    
    /// <summary>
    /// 重置指定音效的冷却时间
    /// </summary>
    /// <param name="sfxName">音效名称</param>
    public void ResetSFXCooldown(string sfxName)
    {
        // Clears the window and count so the next call plays as a fresh first play at full volume.
        if (sfxCooldowns.ContainsKey(sfxName))
        {
            sfxCooldowns.Remove(sfxName);
            if (sfxRepeatCount.ContainsKey(sfxName))
            {
                sfxRepeatCount.Remove(sfxName);
            }
            Debug.Log($"重置音效 '{sfxName}' 的冷却时间");
        }
    }
    
    /// <summary>
    /// 启用或禁用音效冷却系统
    /// </summary>
    /// <param name="enabled">是否启用</param>
    public void SetSFXCooldownEnabled(bool enabled)
    {
        enableSFXCooldown = enabled;
        // Disabling clears all open windows, while custom cooldowns are kept for when the system
        // is turned back on.
        if (!enabled)
        {
            // 清空所有冷却状态
            sfxCooldowns.Clear();
            sfxRepeatCount.Clear();
        }
        Debug.Log($"音效冷却系统已{(enabled ? "启用" : "禁用")}");
    }
    
    /// <summary>
    /// 设置重复音效的音量倍数
    /// </summary>
    /// <param name="multiplier">音量倍数 (0.0 - 1.0)</param>
    public void SetRepeatedSFXVolumeMultiplier(float multiplier)
    {
        // At 0 every repeat is silent, since repeats use an exponent of at least 1; at 1 repeats
        // play at full volume.
        repeatedSFXVolumeMultiplier = Mathf.Clamp01(multiplier);
        Debug.Log($"重复音效音量倍数设置为: {repeatedSFXVolumeMultiplier}");
    }
    
    /// <summary>
    /// 设置最大重复播放次数
    /// </summary>
    /// <param name="count">最大次数</param>
    public void SetMaxRepeatedSFXCount(int count)
    {
        // At 1, every call inside a window is dropped, because the first play already sets the
        // count to 1.
        maxRepeatedSFXCount = Mathf.Max(1, count);
        Debug.Log($"最大重复播放次数设置为: {maxRepeatedSFXCount}");
    }
    
    // ===================== 工具方法 =====================
    
    /// <summary>
    /// 检查音乐是否正在播放
    /// </summary>
    /// <returns>是否正在播放</returns>
    public bool IsMusicPlaying()
    {
        return musicSource.isPlaying;
    }
    
    /// <summary>
    /// 获取当前播放的音乐名称
    /// </summary>
    /// <returns>当前音乐名称</returns>
    public string GetCurrentMusicName()
    {
        // During a cross-fade this still names the outgoing clip until the handover.
        if (musicSource.clip != null)
        {
            return musicSource.clip.name;
        }
        return string.Empty;
    }
    
    /// <summary>
    /// 获取当前音乐音量
    /// </summary>
    /// <returns>音量值(0-1)</returns>
    public float GetMusicVolume()
    {
        // Returns the stored volume, even while muted.
        return musicCategory.volume;
    }
    
    /// <summary>
    /// 获取当前音效音量
    /// </summary>
    /// <returns>音量值(0-1)</returns>
    public float GetSFXVolume()
    {
        return sfxCategory.volume;
    }
    
    /// <summary>
    /// 获取音乐是否静音
    /// </summary>
    /// <returns>是否静音</returns>
    public bool IsMusicMuted()
    {
        return musicCategory.isMuted;
    }
    
    /// <summary>
    /// 获取音效是否静音
    /// </summary>
    /// <returns>是否静音</returns>
    public bool IsSFXMuted()
    {
        return sfxCategory.isMuted;
    }
    
    /// <summary>
    /// 检查是否存在指定的音乐资源
    /// </summary>
    /// <param name="musicName">音乐名称</param>
    /// <returns>是否存在</returns>
    public bool HasMusic(string musicName)
    {
        // Names are clip asset names, matched exactly.
        return musicClips.ContainsKey(musicName);
    }
    
    /// <summary>
    /// 检查是否存在指定的音效资源
    /// </summary>
    /// <param name="sfxName">音效名称</param>
    /// <returns>是否存在</returns>
    public bool HasSFX(string sfxName)
    {
        return sfxClips.ContainsKey(sfxName);
    }
}
