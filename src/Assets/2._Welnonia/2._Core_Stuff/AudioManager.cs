/*
 * Plays background music on one AudioSource and sound effects on a fixed pool of 20 AudioSources
 * built in Awake under sfxSourcesContainer. Clips are looked up by BGMEnum and SFXEnum in
 * serialized dictionaries. A sound takes the first free pooled source and plays, and a coroutine
 * frees the slot after the clip's length. ChangeBGM fades the current track out, swaps the clip
 * and fades back in, or just plays when no music is on. The static wrappers go through the
 * singleton, and the volume getters return -1 when there is none.
 */
using System.Collections;
using Twitchy;
using UnityEngine;
using Twitchy.Iterators;

/// <summary>
/// Maps each track to its clip; playBGM and ChangingBGM index it by BGMEnum.
/// </summary>
[System.Serializable]
public class BGMDictionary : TwitchyPseudoSerializableDictionary<AudioManager.BGMEnum, AudioClip> { }

[System.Serializable]
public class SFXDictionary : TwitchyPseudoSerializableDictionary<AudioManager.SFXEnum, AudioClip> { }

/// <summary>
/// One pooled sound-effect source. inUse marks it taken until ClearAudioObject frees it, and thisT
/// is the transform PlaySound positions.
/// </summary>
[System.Serializable]
public class AudioObject
{
    public AudioSource source;
    public bool inUse;
    public Transform thisT;
    public AudioObject(AudioSource src, Transform t) { source = src; thisT = t; }
}

public class AudioManager : TwitchySingleton<AudioManager>
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed when members are added in between.
    /// </summary>
    public enum BGMEnum
    {
        NONE = -1,
        Opening = 0,
        Menu = 1,
        Team = 2,

        RacingStory = 100,
        RacingPVP = 101,
        RacingTA = 102,
        RacingScore = 103
    }
    public enum SFXEnum
    {
        NONE = -1,
        GeneralBtnClick = 1000,
        ListScroller_Scroll = 1005,
        PART_SELECT = 1006,
        PART_EQUIP = 1007,
        PART_UNEQUIP = 1008,
        PART_LEVELUP = 1009,
        GASHA_REVEAL = 1010,
        IntroClick = 2000,
        COIN = 3000,
        GOLD = 3001,
        ITEM = 3002,
        TIME = 3003,
        MISSION = 3004,

        RACE_CAM = 4001,
        RACE_HOLD = 4002,
        RACE_FAIL = 4003,
        RACE_GOOD = 4004,
        RACE_PERFECT = 4005,
        RACE_STARS = 4006,
        RACE_SCORE = 4007,
        RACE_WIN = 4008,
        RACE_LOSE = 4009,

        RACE_1 = 4100,
        RACE_2 = 4101,
        RACE_3 = 4102,
        RACE_0 = 4103,

        RACE_READY = 4104,
        RACE_GO = 4105,
        PLAYER_LEVELUP = 4106,

        RACE_Car_On = 4200,
        RACE_Car_Off = 4201,
        RACE_PowerGauge = 4300,
    }

    [HideInInspector]
    [SerializeField]
    protected BGMDictionary bgms = new BGMDictionary();
    [HideInInspector]
    [SerializeField]
    protected SFXDictionary sfxs = new SFXDictionary();

    [SerializeField]
    protected float defaulChangeBMXFadeTime = 0.5f;
    [SerializeField]
    protected float defaultBGMVolume = 0.5f;
    [SerializeField]
    protected float defaultSFXVolume = 1f;
    /// <summary>
    /// Both start at 0 until set through BGMVolume/SFXVolume or the static setters; the Default*
    /// properties only report the serialized defaults.
    /// </summary>
    protected float bgmVolume;
    protected float sfxVolume;
    /// <summary>
    /// Static pool shared by all the static helpers; filled in Awake and never resized.
    /// </summary>
    static AudioObject[] audioObjects;

    [SerializeField]
    protected AudioSource bgmSource;
    [SerializeField]
    protected GameObject sfxSourcesContainer;

    /// <summary>
    /// True from playBGM until StopBGM; decides whether ChangeBGM fades or plays directly.
    /// </summary>
    bool isPlayingMusic;


    BGMEnum currentBGMEnum = BGMEnum.NONE;

    public BGMDictionary BGMs
    {
        get { return bgms; }
    }
    public SFXDictionary SFXs
    {
        get { return sfxs; }
    }

    public static float DefaultBGMVolume
    {
        get { return AudioManager.instance.defaultBGMVolume; }
    }

    public static float DefaultSFXVolume
    {
        get { return AudioManager.instance.defaultSFXVolume; }
    }

    public float BGMVolume
    {
        get { return bgmVolume; }
        set
        {
            bgmVolume = value;
            AudioManager.instance.bgmSource.volume = bgmVolume;
        }
    }

    public float SFXVolume
    {
        get { return sfxVolume; }
        set
        {
            sfxVolume = value;
            // Applies to all 20 pooled sources at once, including any that are mid-play.
            for (int i = 0; i < audioObjects.Length; ++i)
            {
                audioObjects[i].source.volume = sfxVolume;
            }
        }
    }

    public static BGMEnum CurrentBGMEnum
    {
        get { return AudioManager.instance.currentBGMEnum; }
    }

	/// <summary>
	/// sfxSourcesContainer must be assigned before this runs, because every pooled source is
	/// parented to it. The sources neither loop nor play on awake; each plays only when PlaySound
	/// picks it.
	/// </summary>
	protected void Awake() { // Awake is called first 
        EstablishTwitchySingleton(this);

        // make the audio sources
        audioObjects = new AudioObject[20];
        for (int i = 0; i < audioObjects.Length; i++)
        {
            GameObject obj = new GameObject();
            obj.name = "AudioSource";
            AudioSource src = obj.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = false;
            Transform t = obj.transform;
            t.parent = sfxSourcesContainer.transform;
            audioObjects[i] = new AudioObject(src, t);
        }
    }

    public void playBGM(BGMEnum _bgm, bool loop)
    {
        currentBGMEnum = _bgm;
	isPlayingMusic = true;
        bgmSource.loop = loop;
        bgmSource.playOnAwake = false;
        // ignoreListenerVolume keeps the music independent of AudioListener.volume, so only
        // bgmVolume controls its loudness.
        bgmSource.ignoreListenerVolume = true;
        bgmSource.clip = bgms[currentBGMEnum];
        bgmSource.volume = bgmVolume;
        bgmSource.Play();
    }

    public static void PlayBGM()
    {
        PlayBGM(BGMEnum.Opening, true);
    }
    /// <summary>
    /// Play BGM.
    /// </summary>
    /// <param name="_bgm">Bgm.</param>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    public static void PlayBGM(BGMEnum _bgm, bool loop = true)
    {
        // Does nothing when no tracks are configured.
        if (AudioManager.instance.bgms != null && AudioManager.instance.bgms.Count > 0)
            AudioManager.instance.playBGM(_bgm, loop);
    }

    public static void StopBGM()
    {
        if (AudioManager.instance.isPlayingMusic && AudioManager.instance.bgmSource != null)
        {
            // Clearing the flag makes the next ChangeBGM start without a fade.
            AudioManager.instance.isPlayingMusic = false;
            AudioManager.instance.bgmSource.Stop();
        }
    }

    public static void StopAllSFX()
    {
        if (AudioManager.instance == null)
        {
            return;
        }
        // Frees every slot, playing or not; ClearAudioObject coroutines already scheduled still
        // run later and set inUse false again.
        foreach (AudioObject obj in audioObjects)
        {
            if (obj.inUse)
            {
                obj.source.Stop();
            }
            obj.inUse = false;
        }
    }


    /// <summary>
    /// Each half advances t by deltaTime / fadeTime per frame. With fadeTime 0.5, t rises about
    /// 0.033 per frame at 60 fps, so the fade-out and the fade-in each take about 30 frames.
    /// </summary>
    protected IEnumerator ChangingBGM(BGMEnum _bgm, float fadeTime, bool loop)
    {
	
        // fade out
        float t = 0f;
        float rate = 1f / fadeTime;
        while (t < 1f)
        {
            t += Time.deltaTime * rate;
            AudioManager.instance.bgmSource.volume = Mathf.Lerp(BGMVolume, 0f, t);
            yield return null;
        }

        // stop the audio source then change music
        bgmSource.Stop();

        // The new clip starts silent, because Lerp clamps t at 1 and the fade-out left the volume
        // at 0.
        currentBGMEnum = _bgm;

        bgmSource.clip = bgms[_bgm];
        bgmSource.loop = loop;

        bgmSource.Play();

        // fade in
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * rate;
            AudioManager.instance.bgmSource.volume = Mathf.Lerp(0f, BGMVolume, t);
            yield return null;
        }
    }

    /// <summary>
    /// Uses the serialized default fade time, which is 0.5 seconds unless changed in the Inspector.
    /// </summary>
    public static void ChangeBGM(BGMEnum _bgm, bool loop=true)
    {
        ChangeBGM(_bgm, AudioManager.instance.defaulChangeBMXFadeTime, loop);
    }

    public static void ChangeBGM(BGMEnum _bgm, float fadeTime, bool loop=true)
    {
        if (AudioManager.instance.bgms != null && AudioManager.instance.bgms.Count > 0)
        {
            // With no music playing, or no source, it switches at once through PlayBGM without
            // fading.
            if (!AudioManager.instance.isPlayingMusic || AudioManager.instance.bgmSource == null)
            {

                PlayBGM(_bgm, loop);

            }

            else
            {

                AudioManager.instance.isPlayingMusic = true;
                AudioManager.instance.StartCoroutine(AudioManager.instance.ChangingBGM(_bgm, fadeTime, loop));
            }
        }
    }
   
    /// <summary>
    /// Afterwards SetBGMVolume skips the source and GetBGMVolume returns -1, because their
    /// bgmSource check is false for a destroyed object.
    /// </summary>
    public void DestroyMusicSource()
    {
        Destroy(bgmSource.gameObject);
    }

    /// <summary>
    /// Linear scan for the first free slot. If all 20 are busy it returns 0, so a 21st simultaneous
    /// sound takes over slot 0 and replaces the clip it was playing.
    /// </summary>
    private static int GetUnusedAudioObject()
    {
        for (int i = 0; i < audioObjects.Length; i++)
        {
            if (!audioObjects[i].inUse)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Positions the pooled source in world space; it keeps whatever volume it last had, unlike the
    /// 2D overload, which applies sfxVolume.
    /// </summary>
    public static AudioObject PlaySound(AudioClip clip, Vector3 pos)
    {
        int audioObj= GetUnusedAudioObject();
        audioObjects[audioObj].inUse = true;
        
        // set the transform/pos
        audioObjects[audioObj].thisT.position = pos;
        
        // set and play the audio clip
        audioObjects[audioObj].source.clip = clip;
        audioObjects[audioObj].source.Play();
        
        // get the clip duration
        float duration = audioObjects[audioObj].source.clip.length;
        
        // start the clear
        AudioManager.instance.StartCoroutine(AudioManager.instance.ClearAudioObject(audioObj, duration));
        
        return audioObjects[audioObj];
    }

    /// <summary>
    /// Places the source at the container's origin and applies sfxVolume before playing.
    /// </summary>
    public static AudioObject PlaySound(AudioClip clip)
    {
        int audioObj = GetUnusedAudioObject();
        audioObjects[audioObj].inUse = true;

        // set the transform/pos
        audioObjects[audioObj].thisT.localPosition = Vector3.zero;

        // set and play the audio clip
        audioObjects[audioObj].source.clip = clip;
        audioObjects[audioObj].source.volume = AudioManager.instance.sfxVolume;
        audioObjects[audioObj].source.Play();

        // get the clip duration
        float duration = audioObjects[audioObj].source.clip.length;

        // start the clear
        AudioManager.instance.StartCoroutine(AudioManager.instance.ClearAudioObject(audioObj, duration));

        return audioObjects[audioObj];
    }

    /// <summary>
    /// Looks up the clip by enum and plays it through the 2D PlaySound overload.
    /// </summary>
    public static void PlaySFX(SFXEnum _sfxEnum)
    {
        PlaySound(AudioManager.instance.sfxs[_sfxEnum]);
    }

    /// <summary>
    /// Same lookup, played through the world-space overload.
    /// </summary>
    public static void PlaySFX(SFXEnum _sfxEnum, Vector3 _pos)
    {
        PlaySound(AudioManager.instance.sfxs[_sfxEnum], _pos);
    }

    /// <summary>
    /// Counts duration down by each frame's deltaTime, then frees the slot through ClearAudioObject
    /// with no further wait.
    /// </summary>
    static IEnumerator SoundRoutine2D(int ID, float duration)
    {
        while (duration > 0f)
        {
            duration -= Time.deltaTime;
            yield return null;
        }
        
        AudioManager.instance.StartCoroutine(AudioManager.instance.ClearAudioObject(ID, 0f));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so when Time.timeScale is below 1 the slot stays taken
    /// longer than the clip plays.
    /// </summary>
    IEnumerator ClearAudioObject(int ID, float duration)
    {
        yield return new WaitForSeconds(duration);
        audioObjects[ID].inUse = false;
    }

    public static void SetSFXVolume(float val)
    {
        if (AudioManager.instance != null)
            AudioManager.instance.SFXVolume = val;
    }

    public static void SetBGMVolume(float val)
    {
        if (AudioManager.instance != null && AudioManager.instance.bgmSource)
            AudioManager.instance.BGMVolume = val;
    }

    public static float GetSFXVolume()
    {
        if (AudioManager.instance != null)
            return AudioManager.instance.SFXVolume;
        return -1f;
    }

    public static float GetBGMVolume()
    {
        if (AudioManager.instance != null && AudioManager.instance.bgmSource)
            return AudioManager.instance.BGMVolume;
        return -1f;
    }
}
