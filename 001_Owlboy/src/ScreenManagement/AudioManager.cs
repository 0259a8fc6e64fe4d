/*
 * Central static hub for game audio. It plays sound effects by name from a sound bank, runs the
 * ground and flying music tracks plus any named extra music cues, and plays songs through
 * MediaPlayer or a GameCue fallback. Callers register each sound with the Mixer under a caller
 * name, and the mixer's stored volume for that pair sets or offsets the cue's Volume variable.
 * Initialize must run first, because it creates the two music cues and reads the categories that
 * the category volume setters use. Update is meant to run once per frame: it advances the song
 * fade and ticks, moves stopped cues into a reuse pool, steps fades and timed sounds, and updates
 * every music cue. Pause and Unpause share a request-based pause state, and the song keeps its own
 * set of interrupt reasons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;

namespace Owlboy.ScreenManagement;

public class AudioManager
{
	/// <summary>
	/// Floor of the cue Volume scale. Fades stop here, and PlaySoundAtDist maps the far edge of its
	/// range to it.
	/// </summary>
	public const float MinVolume = -96.0f;
	
	/// <summary>
	/// Start and target volume that PlayMusicGround(string) passes for both. It is a static field,
	/// so changing it affects later calls.
	/// </summary>
	public static float MaxVolume = -4.0f;

	/// <summary>
	/// Per-caller registry of sounds. Each play method registers the caller and sound name here and
	/// reads back a stored volume.
	/// </summary>
	public static AudioMixer Mixer = new();

	private static float masterVolume;
	private static float soundVolume;
	private static float musicVolume;
	private static MusicCue musicCueGround;
	private static MusicCue musicCueFlying;
	private static AudioCategory defaultCategory;
	private static AudioCategory sound;
	private static AudioCategory ui;
	private static AudioCategory ambience;
	private static AudioCategory music;
	/// <summary>
	/// Seven SFX sub-categories filled by RemakeCategories. SetSoundVolume gives each one the same
	/// level as the main sound categories.
	/// </summary>
	private static AudioCategory[] sfxSubCategories;

	private static AudioEngine engine;
	private static SoundBank soundBank;
	/// <summary>
	/// Extra named music cues. The dictionary is created on the first PlayAdditionalMusicCue and
	/// emptied by StopMusic.
	/// </summary>
	private static Dictionary<string, MusicCue> additionalMusicCues;

	private static AudioListener listener = new AudioListener();
    private static AudioEmitter emitter = new AudioEmitter();
    
    /// <summary>
    /// Game cues registered from outside, keyed by the GameCue itself. Pause pauses them,
    /// getPlayingCue searches them by name, and StopAllSounds stops and clears them.
    /// </summary>
    private static Dictionary<GameCue, PlayingCue> gameCueList = new Dictionary<GameCue, PlayingCue>();
    
    /// <summary>
    /// Cues started through InternalPlaySound, grouped by sound name. A name's list is created on
    /// first use, and Update trims stopped cues from it.
    /// </summary>
    private static Dictionary<string, List<PlayingCue3D>> playingSounds = new Dictionary<string, List<PlayingCue3D>>();
    /// <summary>
    /// Pool of Cue3D wrappers that Update returns when their cue stops. InternalPlaySound reuses
    /// these before it allocates new ones.
    /// </summary>
    private static Stack<Cue3D> available3DCues = new Stack<Cue3D>();

    /// <summary>
    /// Active fades that Update steps. Each entry lowers its cue's Volume variable until it reaches
    /// MinVolume.
    /// </summary>
    private static readonly List<FadeSound> fadeList = new List<FadeSound>();
    /// <summary>
    /// Besides RegisterPlayingCue, only StopCue and StopAllSounds use this list.
    /// </summary>
    private static readonly List<Sound> playingCues = new List<Sound>();
    /// <summary>
    /// Cues paused by Pause, each with a count of requests. Unpause resumes a cue when its count
    /// falls to zero.
    /// </summary>
    private static readonly List<PausedCue> pausedCues = new List<PausedCue>();
    /// <summary>
    /// Delayed plays. Each Delay counts down once per Update call.
    /// </summary>
    private static readonly List<TimedSound> timedSounds = new List<TimedSound>();
    
    /// <summary>
    /// Pause and Unpause act only when this Value changes across the request they add or cancel.
    /// </summary>
    private static readonly NegotiatedBool isPaused = new NegotiatedBool();
    
    /// <summary>
    /// Reasons the song is currently interrupted. The song pauses when the first reason is added
    /// and resumes when the last is removed.
    /// </summary>
    private static readonly HashSet<string> interruptReasons = new HashSet<string>();
    
    /// <summary>
    /// Preview cues keyed by sound name, at most one per name, replaced or reused by PlayPreview.
    /// </summary>
    private static Dictionary<string, Sound> previews = new Dictionary<string, Sound>();
    
    /// <summary>
    /// Set by the first RemakeWaveBanks call. After that, later calls only stop sounds.
    /// </summary>
    private static bool initedAudio;

	/// <summary>
	/// Starts true, so songs go through the GameCue fallback. Any MediaPlayer exception also sets
	/// it, and once set it stays set.
	/// </summary>
	private static bool isMediaPlayerAbsent = true;
	/// <summary>
	/// True when no song should be playing. While it is set, InterruptSong and ResumeSong leave
	/// playback alone.
	/// </summary>
	private static bool isStopped;
	/// <summary>
	/// Set by FadeOutSong. UpdateSong clears it and stops the song once the fade reaches zero.
	/// </summary>
	private static bool fadeSongAndStop = false;

    /// <summary>
    /// Screen types whose InterruptsTimedMusic flag ShouldInterrupt(GameScreen[]) ignores.
    /// </summary>
    private static readonly List<Type> ignoreScreenTypes = new List<Type>();

    /// <summary>
    /// Pause record for one cue. Because it is a struct, callers change a copy and must store it
    /// back into the list.
    /// </summary>
    private struct PausedCue
    {
        public int pauseRequests;
        public Sound cue;

        public PausedCue(Sound cue, int pauseRequests)
        {
            this.cue = cue;
            this.pauseRequests = pauseRequests;
        }
    }
    
	/// <summary>
	/// Must run before any other member. It creates the ground and flying music cues and reads the
	/// categories the volume setters use.
	/// </summary>
	public static void Initialize(AudioEngine audioEngine, SoundBank sounds)
	{
        musicCueGround = new MusicCue();
        musicCueFlying = new MusicCue();

		engine = audioEngine;
		soundBank = sounds;

		RemakeCategories();
	}

	/// <summary>
	/// Looks up each category by name from the current engine. It runs again after the wave banks
	/// are rebuilt, since the engine may have been replaced.
	/// </summary>
	public static void RemakeCategories()
	{
		defaultCategory = engine.GetCategory("Default");

        sound = engine.GetCategory("SFX");
        ui = engine.GetCategory("UI");
        ambience = engine.GetCategory("Ambience");
        music = engine.GetCategory("Music");

		sfxSubCategories = new AudioCategory[7];
        sfxSubCategories[0] = engine.GetCategory("Whoosh");
        sfxSubCategories[1] = engine.GetCategory("Enemies");
        sfxSubCategories[2] = engine.GetCategory("Loud");
        sfxSubCategories[3] = engine.GetCategory("Impact");
        sfxSubCategories[4] = engine.GetCategory("Shots");
        sfxSubCategories[5] = engine.GetCategory("Footsteps");
        sfxSubCategories[6] = engine.GetCategory("Doors");
	}

	/// <summary>
	/// Stores the master factor, then reapplies both the sound and music volumes so each category
	/// picks up the new product.
	/// </summary>
	public static void SetMasterVolume(float newMasterVolume)
	{
		masterVolume = newMasterVolume;

		SetSoundVolume(soundVolume);
		SetMusicVolume(musicVolume);

		SetMediaPlayerVolume();
	}

	public static void SetSoundVolume(float newSoundVolume)
	{
		soundVolume = newSoundVolume;

		var min = 0.0f;
		var max = 2.0f;

		// Maps master times sound linearly onto 0 to 2. For example, master 0.5 and sound 1 give
		// 1.0, and both at 1 give 2.0. The same value goes to the default, SFX, ambience and UI
		// categories and to every SFX sub-category.
		var result = min + (max - min) * masterVolume * soundVolume;

		defaultCategory.SetVolume(result);
        sound.SetVolume(result);
        ambience.SetVolume(result);
        ui.SetVolume(result);

		foreach (var sfxSubCategory in sfxSubCategories)
		{
			sfxSubCategory.SetVolume(result);
		}
	}

	public static void SetMusicVolume(float newMusicVolume)
	{
		musicVolume = newMusicVolume;

		var min = 0.0f;
		var max = 2.0f;

        // Uses the same 0 to 2 mapping as sound but applies it only to the music category. The
        // song back end picks up the change through SetMediaPlayerVolume.
        var result = min + (max - min) * masterVolume * musicVolume;

        music.SetVolume(result);

        SetMediaPlayerVolume();
	}

	/// <summary>
	/// Always stops every sound first. Only the first call rebuilds the engine and sound bank;
	/// later calls return right after stopping.
	/// </summary>
	public static void RemakeWaveBanks()
	{
		StopAllSounds();

		if (initedAudio)
		{
			return;
		}

		Tuple<AudioEngine, SoundBank> banks = null;

		try
		{
			banks = GameInfo.ScreenManager.RemakeWaveBanks();
		}
		catch (Exception ex)
		{
			// On failure the error is logged and engine is cleared, so the rebuild below is
			// skipped.
			GameInfo.AddLog("Failed to load wave banks: \n" + ex);
			engine = null;
		}

		if (engine != null)
		{
			engine = banks.Item1;
			soundBank = banks.Item2;

			// A new engine means new categories, so they are fetched again and the stored sound
			// and music volumes are reapplied.
			RemakeCategories();

			SetSoundVolume(soundVolume);
			SetMusicVolume(musicVolume);
		}
		// Set even after a failed load, so later calls do not retry.
		initedAudio = true;
	}

    /// <summary>
    /// The first call for a name creates and starts a cue with the given fades. Later calls replay
    /// that cue's current track and ignore the volume and step arguments.
    /// </summary>
    public static void PlayAdditionalMusicCue(string musicName, float startVol = MinVolume, float targetVol = MinVolume, float inPerStep = 0.5f, float outPerStep = 0.5f)
    {
        if (additionalMusicCues == null)
        {
            additionalMusicCues = new Dictionary<string, MusicCue>();
        }

        if (!additionalMusicCues.ContainsKey(musicName))
        {
            var newCue = new MusicCue();
            newCue.StartNewTrack(musicName, startVol, targetVol, inPerStep, outPerStep, false);
            additionalMusicCues.Add(musicName, newCue);
        }
        else
        {
            additionalMusicCues[musicName].PlayCurrentTrack();
        }
    }

    public static MusicCue GetMusicCue(string musicName)
    {
        if (additionalMusicCues != null && additionalMusicCues.ContainsKey(musicName))
        {
            return additionalMusicCues[musicName];
        }

        return null;
    }

	/// <summary>
	/// Divides the position by 50000, the same scale Apply3D uses for emitters, and fixes the
	/// orientation.
	/// </summary>
	public static void UpdateListener(Vector3 position)
	{
        listener.Position = position / 50000.0f;
        listener.Up = Vector3.Up;
        listener.Forward = Vector3.Forward;
        listener.Velocity = Vector3.Zero;
	}

	/// <summary>
	/// Only the call that turns pausing on pauses live 3D cues, registered game cues and all music;
	/// later reasons just add requests. Every call passes its reason on to InterruptSong.
	/// </summary>
	public static void Pause(string reason)
	{
		bool wasPaused = isPaused.Value;
        isPaused.AddRequest(reason);
        
		if (isPaused.Value && !wasPaused)
		{
			if (playingSounds != null && playingSounds.Count > 0)
			{
				foreach (var cues in playingSounds.Values)
                {
                    foreach (var cue in cues)
                    {
                        Sound cue3D = cue.cue3D.Cue;
	                    if (cue3D.IsPlaying)
	                    {
		                    cue3D.Pause();
	                    }

	                    // Recorded whether or not the cue was playing. Unpause only calls Resume
	                    // on cues that report paused.
	                    RequestPause(cue3D);
                    }
				}
			}

			if (gameCueList != null && gameCueList.Count > 0)
            {
                foreach (var key in gameCueList.Keys)
                {
                    if (!key.cue.IsPaused)
                    {
                        key.cue.Pause();
                    }

                    RequestPause(key.cue);
                }
            }

            PauseMusic();
		}

        InterruptSong(reason);
	}

	/// <summary>
	/// Searches by reference. An existing entry has its count raised, and a new cue starts at one.
	/// </summary>
	private static void RequestPause(Sound cue)
	{
		bool found = false;
		for (int i = 0; i < pausedCues.Count; i++)
        {
            PausedCue cueRef = pausedCues[i];
            if (cueRef.cue == cue)
            {
                cueRef.pauseRequests++;
                // Writes the changed struct copy back; without this the increment would be lost.
                pausedCues[i] = cueRef;
                found = true;
                break;
            }
        }

        if (!found)
        {
            pausedCues.Add(new PausedCue(cue, 1));
        }
	}

	/// <summary>
	/// Only the call that clears the last pause request resumes cues and music. Every call passes
	/// its reason on to ResumeSong.
	/// </summary>
	public static void Unpause(string reason)
	{
        bool wasPaused = isPaused.Value;
        isPaused.CancelRequest(reason);
        
		if (!isPaused.Value && wasPaused)
		{
            // unpause game
            for (int i = 0; i < pausedCues.Count; i++)
            {
                PausedCue cue = pausedCues[i];
                // Each entry loses one request per full unpause. For example, an entry at 2 drops
                // to 1 and stays paused until the next full unpause.
                cue.pauseRequests--;

                if (cue.pauseRequests <= 0)
                {
                    if (cue.cue.IsPaused)
                    {
                        cue.cue.Resume();
                    }
                    pausedCues.RemoveAt(i);
                    // Steps back after RemoveAt so the entry that moved into slot i is not
                    // skipped.
                    i--;
                }
                else
                {
                    pausedCues[i] = cue;
                }
            }

            UnpauseMusic();
		}

        ResumeSong(reason);
	}

	/// <summary>
	/// Returns a fresh cue whose Volume is the mixer's stored volume for this caller and sound. It
	/// does not start playback, so the caller must call Play.
	/// </summary>
	public static Sound PlayCue(string caller, string soundName)
	{
		Mixer.AddSound(caller, soundName);

        float catVolume = Mixer.GetSound(caller, soundName).volume;
        return PlaySoundSimple(soundName, catVolume);
    }

    /// <summary>
    /// Plays a new cue loaded by the given cue's name, not the passed instance. If a volume is
    /// given, the mixer's stored volume is added to it; if not, the Volume variable is left as
    /// loaded.
    /// </summary>
    public static void PlayCue(string caller, Sound cue, float? volume = null, bool stop = false)
    {
        Mixer.AddSound(caller, cue.Name);

        if (volume is not null)
        {
	        float catVolume = Mixer.GetSound(caller, cue.Name).volume;
	        volume = catVolume + volume.Value;
        }

        PlaySoundSimple(cue.Name, volume.ToOption()).Play();
    }

    /// <summary>
    /// Loads a fresh cue, sets Volume only when one is given and resets the fade factor to 1. It
    /// does not play the cue.
    /// </summary>
    private static Sound PlaySoundSimple(string soundName, Option<float> volume)
    {
	    Sound cue = LoadCue(soundName);

	    if (volume.HasValue)
	        cue.SetVariable("Volume", volume.Value);

	    cue.SetFadeFactor(1f);

		return cue;
    }

	/// <summary>
	/// Skips Stop when the cue is disposed or already stopped. The removal from the list runs
	/// either way.
	/// </summary>
	public static void StopCue(Sound sndCue)
	{
		if (!sndCue.IsDisposed && !sndCue.IsStopped)
			sndCue.Stop();

		playingCues.Remove(sndCue);
	}

	public static void StopMusic()
	{
        StopGroundMusic();
        StopFlyingMusic();

		if (additionalMusicCues != null)
		{
			foreach (var cue in additionalMusicCues.Values)
			{
				cue.StopBothTracks();
			}

			additionalMusicCues.Clear();
		}
	}

	public static void StopGroundMusic()
	{
        musicCueGround.StopBothTracks();
	}

	public static void StopFlyingMusic()
	{
        musicCueFlying.StopBothTracks();
	}

	public static void FadeGroundMusic()
	{
		musicCueGround.FadeOutCurrentTrack();
	}

	public static void FadeFlyingMusic()
	{
		musicCueFlying.FadeOutCurrentTrack();
	}

	public static void SetFlyingVolume(float volume, bool fixTargetVolume)
	{
		musicCueFlying.SetCurrentTrackVolume(volume, fixTargetVolume);
	}

	public static float GetMusicGroundVolume()
	{
		return musicCueGround.GetVolume();
	}

	public static void SetDuckMusicVolume(float v)
	{
		musicCueGround.SetDuckValue(v);
		musicCueFlying.SetDuckValue(v);
	}

	public static void DuckMusic()
	{
		musicCueGround.Duck();
		musicCueFlying.Duck();
	}

	public static void UnduckMusic()
	{
		musicCueGround.Unduck();
		musicCueFlying.Unduck();
	}

	/// <summary>
	/// Clears every pause request and the song, stops both music tracks and immediately stops all
	/// tracked cues. The per-name 3D lists are not cleared here; Update disposes and pools those
	/// cues once they report stopped.
	/// </summary>
	public static void StopAllSounds()
	{
        isPaused.CancelAllRequests();

		StopSong();

        musicCueGround.StopBothTracks();
        musicCueFlying.StopBothTracks();

		foreach (List<PlayingCue3D> cues in playingSounds.Values)
		{
			foreach (PlayingCue3D cue in cues)
			{
				cue.cue3D.Cue.Stop(AudioStopOptions.Immediate);
			}
		}

        foreach (FadeSound fadeSound in fadeList)
        {
            fadeSound.cue.Stop(AudioStopOptions.Immediate);
        }

        foreach (var cue in playingCues)
        {
            cue.Stop(AudioStopOptions.Immediate);
        }
        
        foreach (var gameCue in gameCueList)
        {
            gameCue.Value.asyncCue.Stop(AudioStopOptions.Immediate);
        }

        pausedCues.Clear();
        playingCues.Clear();
        fadeList.Clear();
        gameCueList.Clear();
	}
	
    public static void PlayRandomSound(string caller, params string[] soundList)
    {
        int soundIndex = GameInfo.random.Next(soundList.Length);
        PlaySound(caller, soundList[soundIndex]);
    }

    /// <summary>
    /// The volume here is an offset on top of the mixer volume, as in PlaySound(caller, name,
    /// volume).
    /// </summary>
    public static void PlayRandomSound(string caller, float volume, params string[] soundList)
    {
        PlaySound(caller, soundList.GetRandomItem(), volume);
    }
    
    /// <summary>
    /// Goes through PlaySoundPitched, so existing instances of the chosen sound are stopped first.
    /// </summary>
    public static void PlayRandomSound(string caller, float volume, float pitch, params string[] soundList)
    {
	    PlaySoundPitched(caller, soundList.GetRandomItem(), pitch, volume);
    }
    
    [Obsolete("Try not to use this. The code that makes it run is pretty bug-prone and not well understood.")]
    public static void FadeASound(string soundName, float fadePerStep)
    {
        if (isSoundPlaying(soundName))
        {
            FadeSound fadeSound = new FadeSound(soundName, fadePerStep);
            fadeList.Add(fadeSound);
        }
    }
    
    [Obsolete("Try not to use this. The code that makes it run is pretty bug-prone and not well understood.")]
    public static void FadeASound(Sound cue, float fadePerStep)
    {
        FadeSound fadeSound = new FadeSound(cue, fadePerStep);
        fadeList.Add(fadeSound);
    }

    /// <summary>
    /// Pending delayed play. Delay counts Update calls, and Volume holds the mixer volume read when
    /// the play was scheduled.
    /// </summary>
    public class TimedSound
    {
        public string Caller;
        public string SoundName;
        public int Delay;
        public float Volume;
        public TimedSound(string caller, string soundName, int delay, float volume)
        {
	        Caller = caller;
            SoundName = soundName;
            Delay = delay;
            Volume = volume;
        }
    }

    /// <summary>
    /// Queues a play that Update fires once the delay runs out. A delay of 0 or 1 fires on the next
    /// Update, because Delay is decremented before the check.
    /// </summary>
    public static void SetTimedSound(string caller, string soundName, int delay)
    {
	    float volume = Mixer.GetSound(caller, soundName).volume;
	    timedSounds.Add(new TimedSound(caller, soundName, delay, volume));
	    Mixer.AddSound(caller, soundName);
    }

    /// <summary>
    /// Fade state for one cue. currentVolume starts from the cue's Volume variable at creation, and
    /// Update lowers it.
    /// </summary>
    private class FadeSound
    {
        public readonly Sound cue;
        public readonly float fadePerStep;
        public float currentVolume;
        public FadeSound(string soundName, float fadePerStep)
        {
            cue = AudioManager.getPlayingCue(soundName);
            currentVolume = cue.GetVariable("Volume");
            this.fadePerStep = fadePerStep;
        }
        public FadeSound(Sound cue, float fadePerStep)
        {
            this.cue = cue;
            currentVolume = cue.GetVariable("Volume");
            this.fadePerStep = fadePerStep;
        }
    }
    
    /// <summary>
    /// Runs once per frame in this order: song volume and ticks, 3D cue retirement, fades, timed
    /// sounds, then music cues.
    /// </summary>
    public static void Update()
    {
        UpdateSong();

		if (playingSounds.Count > 0)
		{
			Dictionary<string, List<PlayingCue3D>>.ValueCollection values = playingSounds.Values;

			foreach (List<PlayingCue3D> cues in values)
			{
				if (cues != null)
                    for (int j = 0; j < cues.Count; j++)
                    {
                        Cue3D cue = cues[j].cue3D;
                        // A stopped cue is disposed and removed, with j stepped back so the next
                        // entry is not skipped, and its wrapper goes back to the pool.
                        if (cue.Cue.IsStopped)
                        {
                            cue.Cue.Dispose();
                            cues.RemoveAt(j);
                            j--;
                            available3DCues.Push(cue);
                        }
                        else if (cue.Emitter != null)
                        {
                            Apply3D(cue);
                        }
                    }
			}
		}
		// Each fade drops by fadePerStep per call, is clamped at MinVolume and stops its cue
		// there. For example, from -90 with a step of 4 it reads -94, then -98, which is clamped
		// to -96 and stopped. A dead cue still counts down, but its variable is not set.
		foreach (FadeSound fadeSound in fadeList)
        {
            if (fadeSound.currentVolume > MinVolume)
            {
                fadeSound.currentVolume -= fadeSound.fadePerStep;
                Sound cue = fadeSound.cue;
                bool isValid = !cue.IsDisposed && !cue.IsStopped;
                if (fadeSound.currentVolume <= MinVolume)
                {
                    fadeSound.currentVolume = MinVolume;
                    if (isValid)
                        fadeSound.cue.Stop();
                    fadeList.Remove(fadeSound);
                    // Removing from the list ends the foreach, so at most one fade can finish per
                    // Update; the rest continue on the next call.
                    break;
                }
                if (isValid)
                    fadeSound.cue.SetVariable("Volume", fadeSound.currentVolume);
            }
        }
		
		if (timedSounds.Count > 0)
		{
			// Finished entries are gathered and removed after the loop, because the list cannot
			// change while it is being enumerated.
			List<TimedSound> cuesToRemove = new ();

			foreach (TimedSound soundRef in timedSounds)
			{
				soundRef.Delay--;
				if (soundRef.Delay <= 0)
				{
					// Fires through PlaySound(caller, name), which stops other instances of the
					// sound and reads the mixer volume at firing time.
					PlaySound(soundRef.Caller, soundRef.SoundName);
					cuesToRemove.Add(soundRef);
				}
			}

			foreach (TimedSound tempRef in cuesToRemove)
            {
                timedSounds.Remove(tempRef);
            }
		}

		if (additionalMusicCues != null)
		{
			foreach (var cue in additionalMusicCues.Values)
			{
				cue.Update();
			}
		}

        musicCueGround.Update();
        musicCueFlying.Update();
    }

	public static void PreloadSounds(params string[] sounds)
	{
		foreach (string sound in sounds)
		{
            PreloadSound(sound);
        }
	}

	public static void PreloadSound(string soundName, IAudioEmitter emitter = null)
	{
	}

	/// <summary>
	/// Goes through safeCheckKey, so asking about an unknown name adds an empty list for it and
	/// returns false. Stopped cues still count until Update removes them.
	/// </summary>
	public static bool isSoundPlaying(string soundName)
	{
		safeCheckKey(soundName);
		return playingSounds[soundName].Count > 0;
	}

	public static Sound GetCue(string soundName)
	{
		return LoadCue(soundName);
	}

    /// <summary>
    /// Searches the 3D lists first and returns the first cue for the name, then searches the
    /// registered game cues by name. Returns null when neither has one.
    /// </summary>
    public static Sound getPlayingCue(string soundName)
    {
        Sound cue = GetFromPlayingSounds(soundName);

        if (cue == null)
        {
            cue = GetFromGameCues(soundName);
        }

        return cue;
    }

    private static Sound GetFromPlayingSounds(string soundName)
    {
        Option<List<PlayingCue3D>> mCues = GamedevUtility.Option.GetMaybe(playingSounds, soundName);
        if (mCues.HasValue)
        {
            var cues = mCues.Value;
            if (cues.Count > 0)
            {
                foreach (var cue in cues)
                {
                    return cue.cue3D.Cue;
                }
            }
        }

        return null;
    }

    private static Sound GetFromGameCues(string soundName)
    {
        var mCues = gameCueList.Values;
        foreach (var pCue in mCues)
        {
            if (pCue.asyncCue.Name == soundName)
            {
                return pCue.asyncCue;
            }
        }

        return null;
    }

	/// <summary>
	/// Stops every live instance of the name. The entries stay listed until Update disposes them.
	/// </summary>
	public static void stopSound(string soundName)
	{
		safeCheckKey(soundName);
		foreach (PlayingCue3D cueHolder in playingSounds[soundName])
        {
            Cue3D cue = cueHolder.cue3D;
            if(!cue.Cue.IsDisposed && !cue.Cue.IsStopped)
                cue.Cue.Stop();
        }
	}

	/// <summary>
	/// Writes only to cues that are non-null, not disposed and not stopped; any other call does
	/// nothing.
	/// </summary>
	public static void SetVariable(Sound cue, string variableName, float variableValue)
	{
        if (IsPlayable(cue))
        {
	        cue.SetVariable(variableName, variableValue);
        }
	}

    /// <summary>
    /// Returns no value for a stopped or disposed cue instead of reading it.
    /// </summary>
    public static Option<float> GetVariable(Sound cue, string variableName)
    {
	    if (!cue.IsStopped && !cue.IsDisposed)
        {
            return cue.GetVariable(variableName);
        }
	    return default(Option<float>);
    }

	/// <summary>
	/// Acts on the sound-effect cues of that name, not on the song.
	/// </summary>
	public static void SetSongVolume(string soundName, float volume)
	{
		InternalSetVolume(soundName, volume);
	}

	public static void StopPreviews()
	{
		StopAllPreviews();
	}

    /// <summary>
    /// Null or empty names are ignored.
    /// </summary>
    public static void PreviewSound(string soundName, float volume, bool forceStop = false)
    {
        if (!String.IsNullOrEmpty(soundName))
        {
	        PlayPreview(soundName, volume, forceStop);
	    }
    }

    /// <summary>
    /// Returns null for a null or empty name. Otherwise it stops other instances of the sound and
    /// plays a new one at the mixer's stored volume. The result is also null when sound is
    /// disabled.
    /// </summary>
    public static Sound PlaySound(string caller, string soundName)
    {
        if (!String.IsNullOrEmpty(soundName))
        {
            Mixer.AddSound(caller, soundName);

            float catVolume = Mixer.GetSound(caller, soundName).volume;

            Sound cue = InternalPlaySound(soundName, catVolume, Option<float>.None, true);
            
            return cue;
        }
        return null;
    }

    /// <summary>
    /// Plays only inside maxDist. Volume rises linearly from MinVolume at maxDist to maxVol at
    /// minDist and closer. For example, distance 700 with the defaults gives (1000 - 700) / 600 =
    /// 0.5, so -96 + 96 * 0.5 = -48.
    /// </summary>
    public static void PlaySoundAtDist(string caller, string soundName, Vector2 a, Vector2 b, float maxDist = 1000, float minDist = 400, float maxVol = 0)
    {
        float distance = Geometry.PointDistance(a, b);
        if(distance < maxDist){
            float minVol = MinVolume;
            float percentage = Utility.Clamp((maxDist - distance) / (maxDist - minDist), 0, 1);
            float volume = (minVol + ((maxVol - minVol) * percentage));
            PlaySound(caller, soundName, volume);
        }
    }

	/// <summary>
	/// Unlike the two-argument overload, this throws on a null or empty name. The given volume is
	/// registered with the mixer and then has the mixer's stored volume added to it.
	/// </summary>
	public static Sound PlaySound(string caller, string soundName, float volume)
	{
		if (String.IsNullOrEmpty(soundName))
		{
			throw new Exception("Couldn't find a sound by the name " + soundName);
		}
		Mixer.AddSound(caller, soundName, volume);

        float catVolume = Mixer.GetSound(caller, soundName).volume;

        volume = volume + catVolume;

        return InternalPlaySound(soundName, volume, Option<float>.None, true);
	}

    /// <summary>
    /// A negative pitch means no pitch change. Mixer registration happens after playing and uses
    /// the combined volume.
    /// </summary>
    public static void PlaySoundPitched(string caller, string soundName, float pitch = -1, float volume = 0, bool stopExistingSound = true)
    {
        if(!String.IsNullOrEmpty(soundName))
        {           
            float catVolume = Mixer.GetSound(caller, soundName).volume;
            volume = volume + catVolume;

            InternalPlaySound(soundName, volume, pitch, stopExistingSound);

            Mixer.AddSound(caller, soundName, volume);
        }
    }

    /// <summary>
    /// Locks each cue while checking and writing it. An unknown name gets an empty list, so the
    /// loop does nothing.
    /// </summary>
    private static void InternalSetVolume(string soundName, float volume)
    {
        safeCheckKey(soundName);
        foreach (var cueHolder in playingSounds[soundName])
        {
	        var cue = cueHolder.cue3D.Cue;
            lock (cue)
            {
	            if (IsPlayable(cue))
	            {
		            cue.SetVariable("Volume", volume);
	            }
            }
        }
    }

	/// <summary>
	/// Keeps at most one preview per name. A playing preview is reused with the new volume unless
	/// stopExistingSounds is set. A forced call, or one whose cue is neither prepared, preparing
	/// nor disposed, stops, disposes and forgets the old cue before a new one is loaded.
	/// </summary>
	private static void PlayPreview(string soundName, float volume, bool stopExistingSounds)
	{
		bool isExistingSound = false;

		Option<Sound> checkCue = GamedevUtility.Option.GetMaybe(previews,soundName);
		if (checkCue.HasValue)
		{
			Sound cue = checkCue.Value;

			if (cue.IsPlaying && !stopExistingSounds)
			{
				cue.SetVariable("Volume", volume);
				isExistingSound = true;
			}
			else if (stopExistingSounds || (!cue.IsPrepared && !cue.IsPreparing && !cue.IsDisposed))
			{
				if (!cue.IsStopped && cue.IsPlaying)
				{
					cue.Stop(AudioStopOptions.Immediate);
				}

				cue.Dispose();
				previews.Remove(soundName);
			}
		}

		// Skipped when the existing preview was kept or sound is disabled. Otherwise the new cue
		// replaces the dictionary entry.
		if (!isExistingSound && GameInfo.soundEnabled)
		{
			Sound cue = LoadCue(soundName);
			cue.SetVariable("Volume", volume);
			cue.Play();
			previews[soundName] = cue;
		}
    }

	/// <summary>
	/// Immediately stops any preview that is playing, disposes each one not yet disposed, then
	/// empties the dictionary.
	/// </summary>
	private static void StopAllPreviews()
	{
		foreach (var cue in previews.Values)
		{
			if (cue.IsPlaying)
			{
				cue.Stop(AudioStopOptions.Immediate);
			}

            if (!cue.IsDisposed)
            {
                cue.Dispose();
            }
        }
		
		previews.Clear();
    }

    /// <summary>
    /// Stopping existing instances happens even when sound is disabled; in that case null is
    /// returned.
    /// </summary>
    private static Sound InternalPlaySound(string soundName, float volume, Option<float> mPitch, bool stop)
	{
        float pitch = mPitch.OrElse(-1);
        
        if (stop)
        {
            InternalStopSound(soundName);
        }

		if (GameInfo.soundEnabled)
		{        
			if (!playingSounds.ContainsKey(soundName))
			{
				playingSounds[soundName] = new List<PlayingCue3D>(8);
			}

            Cue3D cue;
            // Reuses a wrapper retired by Update before allocating a new one.
            if (available3DCues.Count > 0)
            {
                cue = available3DCues.Pop();
            }
            else
            {
                cue = new Cue3D();
            }

            cue.Cue = LoadCue(soundName);
            // Clearing Emitter keeps a pooled wrapper from carrying over a previous emitter.
            cue.Emitter = null;

            playingSounds[soundName].Add(new PlayingCue3D(cue));

            if (cue.Emitter != null)
            {
                Apply3D(cue);
            }

            cue.Cue.SetVariable("Volume", volume);
            
            // Pitch is applied only for non-negative values and is clamped to 0..1. For example,
            // 1.4 becomes 1, while -1 leaves the pitch variable untouched.
            if (pitch >= 0)
            {
                pitch = Utility.Clamp(pitch, 0, 1);
                cue.Cue.SetVariable("DopplerPitchScalar", pitch);
            }

			cue.Cue.Play();

            return cue.Cue;
        }

	    return null;
    }
 
    /// <summary>
    /// Copies the cue's emitter pose into the shared emitter and scales the position by the same
    /// 1/50000 as the listener.
    /// </summary>
    static void Apply3D(Cue3D cue3D)
    {
        emitter.Position = cue3D.Emitter.Position / 50000.0f;
        emitter.Forward = cue3D.Emitter.Forward;
        emitter.Up = cue3D.Emitter.Up;
        emitter.Velocity = cue3D.Emitter.Velocity;
    }

    /// <summary>
    /// Guarantees a list exists for the name, so indexing playingSounds cannot throw. As a side
    /// effect it adds an entry.
    /// </summary>
    static void safeCheckKey(string keyName)
    {
	    if (!playingSounds.ContainsKey(keyName))
	    {
		    playingSounds[keyName] = new List<PlayingCue3D>(8);
	    }
    }

	/// <summary>
	/// Every call makes a new Sound from the bank, so cues are not shared between plays.
	/// </summary>
	private static Sound LoadCue(string cueName)
	{
		return new Sound(soundBank.GetCue(cueName));
    }

	private static void InternalStopSound(string soundName)
	{
		if (!playingSounds.ContainsKey(soundName))
		{
			playingSounds[soundName] = new List<PlayingCue3D>(8);
		}
		foreach (PlayingCue3D cueHolder in playingSounds[soundName])
        {
            Cue3D cue = cueHolder.cue3D;
            if (!cue.Cue.IsDisposed && !cue.Cue.IsStopped)
                cue.Cue.Stop();
        }
	}

	#region Music Cue Functions

	/// <summary>
	/// Returns the ground cue's name only once its current track has started; otherwise returns the
	/// literal "none".
	/// </summary>
	public static string CurrentMusicGround()
	{
		var hasStartedOnGround = musicCueGround.HasCurrentTrackStarted();

		if (hasStartedOnGround)
		{
            return musicCueGround.Name;
        }

		return "none";
    }

	public static string CurrentMusicFlying()
	{
		bool hasStartedFlying = musicCueFlying.HasCurrentTrackStarted();

		if (hasStartedFlying)
		{
			return musicCueFlying.Name;
		}

		return "none";
    }

	/// <summary>
	/// Start and target are both MaxVolume.
	/// </summary>
	public static void PlayMusicGround(string musicName)
	{
		PlayMusicGround(musicName, MaxVolume, MaxVolume);
	}

	public static void PlayMusicGround(string musicName, float startVol, float targetVolume, float inPerStep = 0.5f, float outPerStep = 0.5f, bool forceXact = false, bool loop = true)
	{
		musicCueGround.StartNewTrack(musicName, startVol, targetVolume, inPerStep, outPerStep, false);
    }

	public static void PlayMusicFlying(string musicName, float startVol, float targetVolume, float inPerStep = 0.5f, float outPerStep = 0.5f)
	{
		musicCueFlying.StartNewTrack(musicName, startVol, targetVolume, inPerStep, outPerStep, false);
	}

	#endregion

	#region AudioManager Helper Methods

	public static void PauseCue(Sound cue)
	{
		if (IsPlayable(cue))
		{
			cue.Pause();
		}
	}

	public static void UnpauseCue(Sound cue)
	{
		if (IsPlayable(cue))
		{
			cue.Resume();
		}
	}

	/// <summary>
	/// Null, disposed and stopped cues count as not playable; paused cues still count as playable.
	/// </summary>
	private static bool IsPlayable(Sound cue)
	{
        return cue != null && !cue.IsDisposed && !cue.IsStopped;
	}

	/// <summary>
	/// True only when the flying and ground cues both exist and both report paused. Extra music
	/// cues are not checked.
	/// </summary>
	public static bool IsMusicPaused()
	{
		if (musicCueFlying != null && musicCueFlying.IsMusicPaused && musicCueGround != null && musicCueGround.IsMusicPaused)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The null checks allow this to run before Initialize has created the music cues.
	/// </summary>
	public static void PauseMusic()
	{
		if (musicCueFlying != null)
		{
			musicCueFlying.Pause();
		}

		if (musicCueGround != null)
		{
			musicCueGround.Pause();
		}

		if (additionalMusicCues != null)
		{
			foreach (var cue in additionalMusicCues.Values)
			{
				cue.Pause();
			}
		}
	}

	public static void UnpauseMusic()
	{
		if (musicCueFlying != null)
		{
			musicCueFlying.Unpause();
		}

		if (musicCueGround != null)
		{
			musicCueGround.Unpause();
		}

		if (additionalMusicCues != null)
		{
			foreach (var cue in additionalMusicCues.Values)
			{
				cue.Unpause();
			}
		}
	}

	public static void SetTargetVolumeGround(float targetVolume, float volPerStep)
	{
		musicCueGround.SetTargetVolume(targetVolume, volPerStep);
    }

	public static void SetTargetVolumeFlying(float targetVolume, float volPerStep)
	{
		musicCueFlying.SetTargetVolume(targetVolume, volPerStep);
    }

	public static bool HasMusicGroundStarted()
	{
		return musicCueGround.HasCurrentTrackStarted();
    }

	public static bool HasMusicFlyingStarted()
	{
		return musicCueFlying.HasCurrentTrackStarted();
    }

	public static bool IsMusicGroundPlaying()
	{
		return musicCueGround.IsCurrentTrackPlaying();
    }

	public static bool IsMusicFlyingPlaying()
	{
		return musicCueFlying.IsCurrentTrackPlaying();
    }

	#endregion

    public static void RegisterPlayingCue(Sound sound)
    {
        playingCues.Add(sound);
    }

    /// <summary>
    /// Keyed by the GameCue, so registering the same one again replaces its PlayingCue entry.
    /// </summary>
    public static void RegisterGameCue(GameCue cue)
    {
        gameCueList[cue] = new PlayingCue(cue.cue);
    }

    public static void RemoveGameCue(GameCue cue)
    {
        gameCueList.Remove(cue);
    }
    
    
    #region Music Functions - Songs

    /// <summary>
    /// Does nothing while the fallback is active. It lower-cases the name before lookup; a failure
    /// is logged and switches to the fallback.
    /// </summary>
    public static void PreloadSong(LoadHandle loadHandle, string songName)
    {
        if (isMediaPlayerAbsent)
            return;

        try
        {
            Song song = TextureHandler.GetSong(songName.ToLowerInvariant(), loadHandle);
            PreloadSong(song);
        }
        catch (Exception ex)
        {
            GameInfo.AddLog("Failed to load song: \n" + ex);
            isMediaPlayerAbsent = true;
        }
    }

    /// <summary>
    /// Marks the song as stopped even when nothing is preloaded. With MediaPlayer present, it plays
    /// the song and immediately stops it.
    /// </summary>
    public static void PreloadSong(Song song)
    {
        isStopped = true;

        if (isMediaPlayerAbsent)
            return;

        try
        {
            MediaPlayer.Play(song);
            MediaPlayer.Stop();
        }
        catch (Exception ex)
        {
            GameInfo.AddLog("Failed to preload song: \n" + ex);
            isMediaPlayerAbsent = true;
        }
    }

    /// <summary>
    /// Only checks that the compiled file exists under Data/Sound/Music; it does not load it.
    /// </summary>
    public static bool HasSong(string songName)
    {
        return FileExt.Exists($"Data/Sound/Music/{songName}.xnb");
    }

    /// <summary>
    /// Both back ends make the new volume current and target, and they enable interrupts unless
    /// dontInterrupt is set. The fallback restarts a GameCue at a level from the per-track offset.
    /// MediaPlayer plays the song, sets repeat and clears the interrupt reasons.
    /// </summary>
    public static void PlaySong(LoadHandle loadHandle, string songName, float volume = 1, bool repeat = false, bool dontInterrupt = false)
    {
        if (isMediaPlayerAbsent)
        {
            switch (songName)
            {
                // Known tracks get an offset added to both ends of the volume range; any other
                // name resets it to 0.
                case "AntiHexMarch":
                    trackVolumeOffset = -30;
                    break;
                
                case "ShantyTownEcho1":
                    trackVolumeOffset = 3;
                    break;
                
                case "musicDungeon3Chase":
                    trackVolumeOffset = 2;
                    break;
                
                case "musicGuardianSuccess":
                    trackVolumeOffset = -3;
                    break;

                default:
                    trackVolumeOffset = 0;
                    break;
            }
            
            targetSongVolume = songVolume = volume;

            gameCue?.Stop();
            
            gameCue = new GameCue(songName);
            
            // Volume is clamped to 0..1 first. For example, offset 0 and volume 0.5 give -10 + 13
            // * 0.5 = -3.5.
            float min = -10.0f + trackVolumeOffset;
            float max = 3.0f + trackVolumeOffset;
            
            float result = min + (max - min) * Utility.Clamp(volume, 0.0f, 1.0f);
            gameCue.Play(result);

            isStopped = false;

            shouldInterrupt = !dontInterrupt;

            // The fallback position comes from this stopwatch and songTicks, which UpdateSong
            // counts. Restarting both puts the position back at zero.
            timer = Stopwatch.StartNew();
            songTicks = 0;
        }
        else
        {
            try
            {
                isStopped = false;

                targetSongVolume = songVolume = volume;
                SetMediaPlayerVolume();

                Song song = TextureHandler.GetSong(songName, loadHandle);
                MediaPlayer.Play(song);
                MediaPlayer.IsRepeating = repeat;

                interruptReasons.Clear();
                shouldInterrupt = !dontInterrupt;
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to play song: \n" + ex);
                isMediaPlayerAbsent = true;
                // The failure has set the flag, so this retry takes the fallback branch. The song
                // members below use the same log, set-flag and retry pattern.
                PlaySong(loadHandle, songName, volume, repeat, dontInterrupt);
            }
        }
    }

    public static bool IsSongPlaying
    {
        get
        {
            if (isMediaPlayerAbsent)
            {
                // In the fallback, the song counts as playing only when a GameCue exists and
                // reports playing.
                if (gameCue != null && gameCue.IsPlaying())
                {
                    return true;
                }

                return false;
            }

            try
            {
                return MediaPlayer.State == MediaState.Playing;
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to check song state: \n" + ex);
                isMediaPlayerAbsent = true;
                return IsSongPlaying;
            }
        }
    }

    public static bool IsSongFinished
    {
        get
        {
            if (isMediaPlayerAbsent)
            {
                // In the fallback, the song counts as finished only when a GameCue exists and is
                // not playing, so before any song this is false.
                if (gameCue != null && !gameCue.IsPlaying())
                {
                    return true;
                }

                return false;
            }

            try
            {
                return MediaPlayer.State == MediaState.Stopped;
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to check song finished: \n" + ex);
                isMediaPlayerAbsent = true;
                return IsSongFinished;
            }
        }
    }

    public static bool IsSongPaused
    {
        get
        {
            // The fallback has no song-level pause, so the shared audio pause state is reported
            // instead.
            if (isMediaPlayerAbsent)
            {
                return isPaused.Value;
            }

            try
            {
                return MediaPlayer.State == MediaState.Paused;
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to check song paused: \n" + ex);
                isMediaPlayerAbsent = true;
                return IsSongPaused;
            }
        }
    }

    public static bool IsSongInterrupted
    {
        get
        {
            return interruptReasons.Count > 0;
        }
    }

    /// <summary>
    /// The fallback returns songTicks, counted per Update while the stopwatch runs. With
    /// MediaPlayer it returns the position's seconds times 60, so 2.5 seconds gives 150.
    /// </summary>
    public static Option<int> PlayPositionInTicks
    {
        get
        {
            if (isMediaPlayerAbsent)
            {
                return songTicks;
            }

            try
            {
                TimeSpan time = MediaPlayer.PlayPosition;
                return (int)(time.TotalSeconds * 60);
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to check song position: \n" + ex);
                isMediaPlayerAbsent = true;
                return PlayPositionInTicks;
            }
        }
    }

    public static void ForcePlayPosition(int ticks)
    {
        
    }
    
    /// <summary>
    /// Only the first reason pauses playback, and only while the song is not stopped. Later reasons
    /// are just added, and adding one that is already present changes nothing.
    /// </summary>
    public static void InterruptSong(string reason)
    {
        if (!isStopped && interruptReasons.Count == 0)
        {
            if (isMediaPlayerAbsent)
            {
                timer?.Stop();
            }
            else
            {
                try
                {
                    MediaPlayer.Pause();
                }
                catch (Exception ex)
                {
                    GameInfo.AddLog("Failed to interrupt song: \n" + ex);
                    isMediaPlayerAbsent = true;
                    InterruptSong(reason);
                    return;
                }
            }
        }

        interruptReasons.Add(reason);
    }

    /// <summary>
    /// Pauses playback directly without touching the interrupt reasons, so a later ResumeSong that
    /// empties the set resumes it.
    /// </summary>
    public static void PauseSong()
    {
        if (isMediaPlayerAbsent)
        {
            timer?.Stop();
        }
        else
        {
            try
            {
                MediaPlayer.Pause();
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to pause song: \n" + ex);
                isMediaPlayerAbsent = true;
                PauseSong();
            }
        }
    }

    /// <summary>
    /// Playback resumes only once the set is empty. That includes removing an unknown reason when
    /// the set is already empty.
    /// </summary>
    public static void ResumeSong(string reason)
    {
        interruptReasons.Remove(reason);

        if (!isStopped && interruptReasons.Count == 0)
        {
            if (isMediaPlayerAbsent)
            {
                timer?.Start();
            }
            else
            {
                try
                {
                    MediaPlayer.Resume();
                }
                catch (Exception ex)
                {
                    GameInfo.AddLog("Failed to resume song: \n" + ex);
                    isMediaPlayerAbsent = true;
                    ResumeSong(reason);
                }
            }
        }
    }

    /// <summary>
    /// Marks the song stopped and drops all interrupt reasons, so resume calls do nothing until
    /// PlaySong runs again.
    /// </summary>
    public static void StopSong()
    {
        isStopped = true;
        interruptReasons.Clear();

        if (isMediaPlayerAbsent)
        {
            gameCue?.Stop();
            timer?.Stop();
        }
        else
        {
            try
            {
                MediaPlayer.Stop();
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("Failed to stop song: \n" + ex);
                isMediaPlayerAbsent = true;
                StopSong();
            }
        }
    }

    public static void SetSongVolumeWithGradient(float volume)
    {
        // Uses a linear tween over the current track's fallback range.
        SetSongVolumeWithGradient(volume, Tween.LinearTween, -10.0f + trackVolumeOffset, 3.0f + trackVolumeOffset);
    }

    /// <summary>
    /// In the fallback, the tween shapes the curve and the volume is not stored in songVolume. With
    /// MediaPlayer, the tween and range are ignored and the volume becomes both current and target.
    /// </summary>
    public static void SetSongVolumeWithGradient(float volume, TweenFunction tween, float min, float max)
    {
        if (isMediaPlayerAbsent)
        {
            float result = min + (max - min) * tween.AtPoint(volume);
            gameCue?.SetVolume(result);

            return;
        }

        targetSongVolume = songVolume = volume;
        SetMediaPlayerVolume();
    }

    /// <summary>
    /// Sets the current and target volume together, so UpdateSong has nothing to fade. The fallback
    /// applies the same clamped range as PlaySong.
    /// </summary>
    public static void SetSongVolume(float volume)
    {
        if (isMediaPlayerAbsent)
        {
            targetSongVolume = songVolume = volume;
            float min = -10.0f + trackVolumeOffset;
            float max = 3.0f + trackVolumeOffset;
            float result = min + (max - min) * Utility.Clamp(volume, 0.0f, 1.0f);
            gameCue?.SetVolume(result);

            return;
        }

        targetSongVolume = songVolume = volume;
        SetMediaPlayerVolume();
    }

    /// <summary>
    /// Starts a fade to zero in UpdateSong, which stops the song once the volume reaches it.
    /// </summary>
    public static void FadeOutSong()
    {
        targetSongVolume = 0;
        fadeSongAndStop = true;
    }
    
    /// <summary>
    /// The setter changes only the current volume, so UpdateSong then steps it back toward
    /// targetSongVolume.
    /// </summary>
    public static float Volume
    {
        get
        {
            return songVolume;
        }
        set
        {
            songVolume = value;
        }
    }

    public static float GetSongVolume()
    {
        return songVolume;
    }

    public static void IgnoreScreenInterruptsBy(Type type)
    {
        ignoreScreenTypes.Add(type);
    }

    public static void ClearScreenIgnores()
    {
        ignoreScreenTypes.Clear();

    }

    public static bool ShouldInterrupt()
    {
        return shouldInterrupt;
    }

    /// <summary>
    /// True when interrupts are enabled for this song and any screen sets InterruptsTimedMusic with
    /// a type that is not in the ignore list. An empty ignore list ignores nothing.
    /// </summary>
    public static bool ShouldInterrupt(GameScreen[] screens)
    {
        if (!shouldInterrupt)
        {
            return false;
        }

        foreach (var screen in screens)
        {
            if (screen.InterruptsTimedMusic)
            {
                var screenType = screen.GetType();
                if (ignoreScreenTypes.Count > 0)
                {
                    if (!ignoreScreenTypes.Contains(screenType))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// UpdateSong moves songVolume toward this level. A value of 0 together with fadeSongAndStop
    /// stops the song.
    /// </summary>
    public static float targetSongVolume;
    
    /// <summary>
    /// Per-track offset that the fallback in PlaySong sets. It shifts both ends of the -10 to 3
    /// range.
    /// </summary>
    private static float trackVolumeOffset = 0;
    
    /// <summary>
    /// Set by PlaySong to the inverse of dontInterrupt and read by ShouldInterrupt.
    /// </summary>
    private static bool shouldInterrupt;

    // Used when MediaPlayer is absent or failed
    private static GameCue gameCue;
    /// <summary>
    /// Runs while a fallback song plays. UpdateSong counts ticks only while it runs, so stopping it
    /// freezes the position.
    /// </summary>
    private static Stopwatch timer;
    private static int songTicks;
    
    // Actual volume of the song
    private static float songVolume;
    /// <summary>
    /// The product last sent to MediaPlayer.Volume.
    /// </summary>
    private static float songInternalVolume;

    /// <summary>
    /// Called first in Update, so song ticks and the fade advance once per frame.
    /// </summary>
    private static void UpdateSong()
    {
        if (timer != null && timer.IsRunning)
        {
            songTicks++;
        }

        // fade in/out
        songVolume = Utility.StepTowards(songVolume, 0.02f, targetSongVolume);

        // set volume
        SetMediaPlayerVolume();

        if (fadeSongAndStop && songVolume <= 0)
        {
            fadeSongAndStop = false;
            StopSong();
        }
    }

    /// <summary>
    /// The fallback maps songVolume, clamped to 0..1, onto the track range. With MediaPlayer the
    /// volume is master times music times song, for example 0.8 * 0.5 * 1 = 0.4.
    /// </summary>
    private static void SetMediaPlayerVolume()
    {
        if (isMediaPlayerAbsent)
        {
            float min = -10.0f + trackVolumeOffset;
            float max = 3.0f + trackVolumeOffset;
            float result = min + (max - min) * Utility.Clamp(songVolume, 0.0f, 1.0f);
            gameCue?.SetVolume(result);

            return;
        }

        songInternalVolume = masterVolume * musicVolume * songVolume;

        try
        {
            MediaPlayer.Volume = songInternalVolume;
        }
        catch (Exception ex)
        {
            GameInfo.AddLog("Failed to set song volume: \n" + ex);
            isMediaPlayerAbsent = true;
            SetMediaPlayerVolume();
        }
    }
    
    #endregion
}
