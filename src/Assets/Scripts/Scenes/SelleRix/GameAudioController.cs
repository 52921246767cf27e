/*
 * Plays in-game background music, move sound effects and a victory fanfare through three child
 * AudioSources, which EnsureAudioSources creates or reuses and sets up for non-spatial output.
 * Init stores the dispatcher, loads any missing clips and applies the saved volume settings.
 * RefreshMusicState then starts or stops the looping background from the dispatcher's game state.
 * A fanfare ducks the background, which with the default duck factor of zero means silencing it,
 * and Update restores the background once a non-looping fanfare stops. While tutorialOwnsMusic is
 * set, only BeginTutorialMusic and EndTutorialMusic drive the music, and Update forces a music
 * restart after the first input gesture.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// In-game music and SFX, played through child AudioSources configured for 2D output.
    /// </summary>
    public class GameAudioController : MonoBehaviour
    {
        /// <summary>
        /// Clips come from the inspector or SetClips, and EnsureClipsLoaded fills any that are
        /// still null, so each may stay null when loading fails.
        /// </summary>
        [SerializeField] private AudioClip backgroundMusic;
        [SerializeField] private AudioClip clickSound;
        [SerializeField] private AudioClip goodMoveSound;
        [SerializeField] private AudioClip cellDeletedSound;
        [SerializeField] private AudioClip unconnectedMoveSound;
        [SerializeField] private AudioClip victorySound;
        [SerializeField] private AudioClip wrongMoveSound;

        /// <summary>
        /// Created by EnsureAudioSources on first use; callers that can run before it check these
        /// for null.
        /// </summary>
        private AudioSource musicSource;
        private AudioSource sfxSource;
        private AudioSource victorySource;
        private DispatcherScript disp;
        /// <summary>
        /// Both stay in 0..100 after ApplyVolumes clamps them; the music percent also sets the
        /// fanfare volume.
        /// </summary>
        private int musicVolumePercent = 100;
        private int sfxVolumePercent = 100;
        /// <summary>
        /// Set only when music stops because play conditions lapsed while volume is above zero, so
        /// the next start sets time to zero explicitly.
        /// </summary>
        private bool musicWasInterrupted;
        /// <summary>
        /// While true, RefreshMusicState returns at once and leaves the background to the tutorial
        /// methods.
        /// </summary>
        private bool tutorialOwnsMusic;
        /// <summary>
        /// Makes ApplyCurrentMusicVolume pick the ducked volume instead of the full one.
        /// </summary>
        private bool musicDuckedForFanfare;
        /// <summary>
        /// Polled by Update, which restores the background once the fanfare source is no longer
        /// playing.
        /// </summary>
        private bool waitingFanfareRestore;
        /// <summary>
        /// One-shot request, read and cleared by the next RefreshMusicState call that gets past its
        /// stop branch.
        /// </summary>
        private bool forceRestartMusic;
        /// <summary>
        /// Ensures the gesture unlock in Update fires only once per component.
        /// </summary>
        private bool audioUnlockHandled;

        /// <summary>
        /// With a factor of 0, DuckedMusicVolume returns 0, so the background is muted rather than
        /// lowered during a fanfare.
        /// </summary>
        public const float TutorialFanfareDuckFactor = 0f;
        public const float DefaultVictoryFanfareDurationSeconds = 7f;
        /// <summary>
        /// Unity treats lower priority numbers as more important (0 highest, 256 lowest), so music
        /// outranks the fanfare and the fanfare outranks SFX when voices run short.
        /// </summary>
        public const int BackgroundMusicPriority = 0;
        public const int FanfarePriority = 32;
        public const int SfxPriority = 128;

        internal AudioSource MusicAudioSource => musicSource;
        internal AudioSource SfxAudioSource => sfxSource;
        internal AudioSource VictoryAudioSource => victorySource;

        internal bool IsMusicDucked => musicDuckedForFanfare;

        internal bool TutorialOwnsMusic => tutorialOwnsMusic;

        /// <summary>Fanfare clip length (matches victory overlay auto-close).</summary>
        public float VictoryFanfareDurationSeconds
        {
            get
            {
                // Clips of 0.1 seconds or less count as unusable; a null or near-empty victory
                // clip yields the 7 second default.
                return victorySound != null && victorySound.length > 0.1f
                    ? victorySound.length
                    : DefaultVictoryFanfareDurationSeconds;
            }
        }

        public static float DuckedMusicVolume(int musicVolumePercent, float duckFactor = TutorialFanfareDuckFactor)
        {
            // Example: 80 percent with the default factor 0 gives 0.8 × 0 = 0, and with factor
            // 0.25 it gives 0.2; 150 percent is clamped and acts as 100.
            return (Mathf.Clamp(musicVolumePercent, 0, 100) / 100f) * Mathf.Clamp01(duckFactor);
        }

        public static float FullMusicVolume(int musicVolumePercent)
        {
            // Converts a percent to Unity's 0..1 range: -10 gives 0 and 50 gives 0.5.
            return Mathf.Clamp(musicVolumePercent, 0, 100) / 100f;
        }

        public static bool NeedsMusicStartOrRestart(bool shouldPlay, int volumePercent, bool isPlaying, bool forceRestart)
        {
            // A disallowed state or zero volume never starts playback, so stopped music stays
            // stopped.
            if (!shouldPlay || volumePercent <= 0)
            {
                return false;
            }
            // Starts the music when it is silent, or restarts it when the caller forces a restart.
            return !isPlaying || forceRestart;
        }

        /// <summary>
        /// True when the player interacted with the page (click/tap/key) or the host AudioContext is running.
        /// </summary>
        public static bool IsAudioUnlockSignal(bool userGesture, bool audioContextRunning)
        {
            return userGesture || audioContextRunning;
        }

        public static bool ShouldUnlockMusic(bool alreadyHandled, bool userGesture, bool audioContextRunning)
        {
            // After the first unlock, later gestures are ignored.
            if (alreadyHandled)
            {
                return false;
            }
            return IsAudioUnlockSignal(userGesture, audioContextRunning);
        }

        public static bool HasUserAudioGesture()
        {
            // A press of any mouse button, any active touch, or a key pressed this frame counts;
            // touchCount includes held touches, so a finger held down reports true every frame.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                return true;
            }
            if (Input.touchCount > 0)
            {
                return true;
            }
            return Input.anyKeyDown;
        }

        public static bool IsHostAudioContextRunning()
        {
            // Returns false, so the unlock in Update depends only on a user gesture.
            return false;
        }

        private void Awake()
        {
            // Loading here lets clip-based members such as VictoryFanfareDurationSeconds work
            // before Init runs.
            EnsureClipsLoaded();
        }

        public void Init(DispatcherScript dispatcher)
        {
            disp = dispatcher;
            EnsureClipsLoaded();
            EnsureAudioSources();
            ResumeWebGLAudioContext();
            // When the dispatcher or its settings are missing, the 100 percent defaults stay and
            // ApplyVolumes, with its music refresh, is skipped.
            if (disp?.MyUserConf?.MyGameSettings != null)
            {
                ApplyVolumes(
                    disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent,
                    disp.MyUserConf.MyGameSettings.SoundEffectsVolumePercent);
            }
        }

        /// <summary>
        /// Safety net: if a clip field is null, load it at runtime through GameAudioClipLoader.
        /// Harmless when the inspector already assigned clips.
        /// </summary>
        private void EnsureClipsLoaded()
        {
            // A field is replaced only when it is null, so assigned clips win; each missing clip
            // is requested under a fixed file name.
            backgroundMusic = ResolveClip(backgroundMusic, "background");
            clickSound = ResolveClip(clickSound, "click");
            goodMoveSound = ResolveClip(goodMoveSound, "good_move");
            cellDeletedSound = ResolveClip(cellDeletedSound, "cell_deleted");
            unconnectedMoveSound = ResolveClip(unconnectedMoveSound, "unconnected_move");
            victorySound = ResolveClip(victorySound, "victory");
            wrongMoveSound = ResolveClip(wrongMoveSound, "wrong_move");
        }

        private static AudioClip ResolveClip(AudioClip current, string fileName)
        {
            if (current != null)
            {
                return current;
            }
            // The loader's result may still be null, and each play path checks its clip before
            // use.
            return GameAudioClipLoader.LoadClip(fileName);
        }

        public void ApplyVolumes(int musicPercent, int sfxPercent)
        {
            musicVolumePercent = Mathf.Clamp(musicPercent, 0, 100);
            sfxVolumePercent = Mathf.Clamp(sfxPercent, 0, 100);
            ApplyCurrentMusicVolume();
            if (sfxSource != null)
            {
                // The SFX source stays at 1 because PlaySfx applies the percent per shot; scaling
                // both would square it, so 50 percent would become 0.25.
                sfxSource.volume = 1f;
            }
            if (victorySource != null)
            {
                // The fanfare follows the music percent, not the SFX percent.
                victorySource.volume = FullMusicVolume(musicVolumePercent);
            }
            // Refreshing here stops or starts the background at once when volume changes to or
            // from zero.
            RefreshMusicState();
        }

        /// <summary>
        /// Plays background loop while in game; stops when the game is not in play or an overlay blocks it.
        /// </summary>
        public void RefreshMusicState()
        {
            if (tutorialOwnsMusic)
            {
                return;
            }
            if (musicSource == null || backgroundMusic == null || disp == null)
            {
                return;
            }

            bool shouldPlay = ShouldPlayBackgroundMusic();
            // Stops music when play is not allowed or the volume is zero.
            if (!shouldPlay || musicVolumePercent <= 0)
            {
                if (musicSource.isPlaying)
                {
                    musicSource.Stop();
                    // Only a state change counts as an interruption; muting by volume leaves the
                    // flag clear, so a later unmute does not rewind.
                    if (!shouldPlay && musicVolumePercent > 0)
                    {
                        musicWasInterrupted = true;
                    }
                }
                return;
            }

            // The force flag is consumed only on calls that reach this point; calls that return
            // early above leave it set for a later refresh.
            bool forceRestart = forceRestartMusic;
            forceRestartMusic = false;

            if (NeedsMusicStartOrRestart(shouldPlay, musicVolumePercent, musicSource.isPlaying, forceRestart))
            {
                musicSource.clip = backgroundMusic;
                musicSource.loop = true;
                if (musicWasInterrupted || forceRestart)
                {
                    // After an interruption or a forced restart, the loop begins from the start.
                    musicSource.time = 0f;
                    musicWasInterrupted = false;
                }
                ApplyCurrentMusicVolume();
                ResumeWebGLAudioContext();
                AudioListener.pause = false;
                // A forced restart can find the source still playing, so it is stopped before
                // Play.
                if (musicSource.isPlaying)
                {
                    musicSource.Stop();
                }
                musicSource.Play();
            }
            else
            {
                // Already playing and not forced: only the volume is refreshed, for example after
                // a duck ends or a volume change.
                ApplyCurrentMusicVolume();
            }
        }

        public void NotifyAudioUnlocked()
        {
            ResumeWebGLAudioContext();
            AudioListener.pause = false;
            // Forces the next refresh to restart the loop from zero.
            forceRestartMusic = true;
            RefreshMusicState();
            // Coroutines need play mode and an active, enabled component.
            if (Application.isPlaying && isActiveAndEnabled)
            {
                StopCoroutine(nameof(RestartMusicAfterUnlockRoutine));
                StartCoroutine(RestartMusicAfterUnlockRoutine());
            }
        }

        /// <summary>Called when the host webapp regains focus (returning from another section).</summary>
        public void OnHostFocusGained()
        {
            ResumeWebGLAudioContext();
            AudioListener.pause = false;
            RefreshMusicState();
        }

        private System.Collections.IEnumerator RestartMusicAfterUnlockRoutine()
        {
            // Two yields delay the second forced restart by two frames after the unlock.
            yield return null;
            yield return null;
            ResumeWebGLAudioContext();
            AudioListener.pause = false;
            forceRestartMusic = true;
            RefreshMusicState();
        }

        public void BeginTutorialMusic(string kind, bool cyclic)
        {
            EnsureClipsLoaded();
            EnsureAudioSources();
            // Set before any early return, so even a muted or clipless call keeps
            // RefreshMusicState away from the music until EndTutorialMusic.
            tutorialOwnsMusic = true;

            if (musicVolumePercent <= 0)
            {
                return;
            }

            // A non-cyclic fanfare arms the automatic restore in Update; a cyclic one loops and
            // stays ducked until EndTutorialMusic("FANFARE") or StopSfx.
            if (IsFanfareKind(kind))
            {
                if (victorySound == null)
                {
                    return;
                }
                PlayFanfare(victorySound, cyclic, !cyclic);
                return;
            }

            waitingFanfareRestore = false;
            musicDuckedForFanfare = false;
            if (victorySource != null && victorySource.isPlaying)
            {
                victorySource.Stop();
            }

            if (backgroundMusic == null)
            {
                return;
            }

            // A background that is already playing keeps its position and only gets new loop and
            // volume settings; with cyclic false it plays through once.
            bool resumeExisting = musicSource.isPlaying && musicSource.clip == backgroundMusic;
            musicSource.clip = backgroundMusic;
            musicSource.loop = cyclic;
            ApplyCurrentMusicVolume();
            if (!resumeExisting)
            {
                musicSource.Play();
            }
        }

        /// <param name="kind">FANFARE ends only the fanfare; any other value ends the tutorial music session.</param>
        public void EndTutorialMusic(string kind = null)
        {
            EnsureAudioSources();
            if (IsFanfareKind(kind))
            {
                EndFanfareKeepBackground();
                return;
            }

            // Any other kind, null included, hands music back; RefreshMusicState then starts the
            // background only if game state allows, and with musicWasInterrupted cleared it does
            // not rewind.
            StopAllTutorialAudio();
            tutorialOwnsMusic = false;
            musicDuckedForFanfare = false;
            waitingFanfareRestore = false;
            musicWasInterrupted = false;
            RefreshMusicState();
        }

        /// <summary>
        /// Plays the given clip directly and skips the dispatcher checks in RefreshMusicState.
        /// </summary>
        internal void StartBackgroundMusicForTests(AudioClip clip)
        {
            EnsureAudioSources();
            if (clip == null || musicSource == null)
            {
                return;
            }
            musicSource.clip = clip;
            musicSource.loop = true;
            ApplyCurrentMusicVolume();
            musicSource.Play();
        }

        internal void PlayFanfareForTests(AudioClip clip, bool loop)
        {
            PlayFanfare(clip, loop, restoreWhenDone: !loop);
        }

        private void PlayFanfare(AudioClip clip, bool loop, bool restoreWhenDone)
        {
            EnsureAudioSources();
            if (clip == null || victorySource == null)
            {
                return;
            }

            // The background is lowered before the fanfare starts.
            DuckBackgroundForFanfare();
            // Calling Stop first means a fanfare that is already playing starts again from the
            // beginning.
            victorySource.Stop();
            victorySource.clip = clip;
            victorySource.loop = loop;
            victorySource.volume = FullMusicVolume(musicVolumePercent);
            victorySource.Play();
            // Only non-looping fanfares arm the restore; a looping source keeps isPlaying true, so
            // Update would never restore it.
            waitingFanfareRestore = restoreWhenDone;
        }

        private static bool IsFanfareKind(string kind)
        {
            // Case-insensitive, so "fanfare" matches too; null never matches.
            return string.Equals(kind, "FANFARE", System.StringComparison.OrdinalIgnoreCase);
        }

        private void EndFanfareKeepBackground()
        {
            if (victorySource != null && victorySource.isPlaying)
            {
                victorySource.Stop();
            }
            // Restores only when a duck or a pending restore exists; otherwise it just clears the
            // flag.
            if (musicDuckedForFanfare || waitingFanfareRestore)
            {
                RestoreBackgroundAfterFanfare();
            }
            else
            {
                waitingFanfareRestore = false;
            }
        }

        private void DuckBackgroundForFanfare()
        {
            if (musicSource == null)
            {
                return;
            }
            musicDuckedForFanfare = true;
            ApplyCurrentMusicVolume();
        }

        private void RestoreBackgroundAfterFanfare()
        {
            if (musicSource == null)
            {
                return;
            }
            musicDuckedForFanfare = false;
            waitingFanfareRestore = false;
            ApplyCurrentMusicVolume();
        }

        private void ApplyCurrentMusicVolume()
        {
            if (musicSource == null)
            {
                return;
            }
            // Example: at 60 percent the music plays at 0.6 normally and at 0 while ducked with
            // the default factor.
            musicSource.volume = musicDuckedForFanfare
                ? DuckedMusicVolume(musicVolumePercent)
                : FullMusicVolume(musicVolumePercent);
        }

        private void Update()
        {
            // The unlock check runs every frame, before the fanfare restore check.
            bool userGesture = HasUserAudioGesture();
            bool audioContextRunning = IsHostAudioContextRunning();
            if (ShouldUnlockMusic(audioUnlockHandled, userGesture, audioContextRunning))
            {
                audioUnlockHandled = true;
                NotifyAudioUnlocked();
            }

            if (!waitingFanfareRestore)
            {
                return;
            }
            // Keeps waiting while the fanfare plays; on the first frame it is found stopped, the
            // background returns to full volume.
            if (victorySource == null || victorySource.isPlaying)
            {
                return;
            }
            RestoreBackgroundAfterFanfare();
        }

        private static void ResumeWebGLAudioContext()
        {
        }

        private void StopAllTutorialAudio()
        {
            if (musicSource != null)
            {
                musicSource.Stop();
            }
            if (victorySource != null)
            {
                victorySource.Stop();
            }
        }

        public bool ShouldPlayBackgroundMusic()
        {
            if (disp == null)
            {
                return false;
            }

            // Music needs play-like mode, the InGame state, an active game controller object and
            // no blocking overlay; failing any one of these stops it.
            return disp.IsPlayLikeMode
                   && disp.MainState == MainStateType.InGame
                   && disp.GameControllerGO != null
                   && disp.GameControllerGO.activeSelf
                   && !disp.IsBlockingOverlayForAudio();
        }

        public void PlayClick()
        {
            if (!CanPlaySfx())
            {
                return;
            }
            PlaySfx(clickSound);
        }

        public void PlayVictory()
        {
            // Gated by the music percent, because the fanfare plays at music volume.
            if (!CanPlayVictory() || victorySound == null)
            {
                return;
            }
            PlayFanfare(victorySound, loop: false, restoreWhenDone: true);
        }

        /// <summary>Stops move outcome SFX and victory fanfare (tutorial / session end).</summary>
        public void StopSfx()
        {
            EnsureAudioSources();
            if (sfxSource != null)
            {
                sfxSource.Stop();
            }
            if (victorySource != null)
            {
                victorySource.Stop();
            }
            // Stopping the fanfare early would otherwise leave the background ducked and the
            // restore flag armed.
            if (musicDuckedForFanfare || waitingFanfareRestore)
            {
                RestoreBackgroundAfterFanfare();
            }
        }

        public void OnMoveOutcome(MoveSoundOutcome outcome)
        {
            if (!CanPlaySfx())
            {
                return;
            }

            // Outcomes not listed map to null and play nothing.
            AudioClip clip = outcome switch
            {
                MoveSoundOutcome.CellDeleted => cellDeletedSound,
                MoveSoundOutcome.WrongMove => wrongMoveSound,
                MoveSoundOutcome.UnconnectedMove => unconnectedMoveSound,
                MoveSoundOutcome.GoodMove => goodMoveSound,
                _ => null
            };

            if (clip == null)
            {
                return;
            }

            // Stopping the SFX source cuts earlier one-shots, so outcome sounds do not stack;
            // clicks from PlayClick are not stopped this way and can overlap.
            EnsureAudioSources();
            sfxSource.Stop();
            PlaySfx(clip);
        }

        private bool CanPlaySfx()
        {
            return disp != null && disp.IsPlayLikeMode && sfxVolumePercent > 0;
        }

        private bool CanPlayVictory()
        {
            return disp != null && disp.IsPlayLikeMode && musicVolumePercent > 0;
        }

        internal void PlaySfx(AudioClip clip)
        {
            if (clip == null || sfxSource == null || sfxVolumePercent <= 0)
            {
                return;
            }
            // Example: at 40 percent PlayOneShot gets a scale of 0.4 against the source volume of
            // 1.
            sfxSource.PlayOneShot(clip, sfxVolumePercent / 100f);
        }

        internal void EnsureAudioSources()
        {
            // Sources are created once; the 2D setup below runs again on every call and overwrites
            // any settings changed in between.
            if (musicSource == null)
            {
                musicSource = CreateChildSource("BackgroundMusicSource");
                musicSource.loop = true;
                musicSource.priority = BackgroundMusicPriority;
            }
            if (sfxSource == null)
            {
                sfxSource = CreateChildSource("SfxSource");
                sfxSource.loop = false;
                sfxSource.priority = SfxPriority;
            }
            if (victorySource == null)
            {
                victorySource = CreateChildSource("VictorySource");
                victorySource.loop = false;
                victorySource.priority = FanfarePriority;
            }

            Configure2DOutput(musicSource, BackgroundMusicPriority);
            Configure2DOutput(sfxSource, SfxPriority);
            Configure2DOutput(victorySource, FanfarePriority);
            // Silences AudioSources left on this object itself, which could otherwise play
            // alongside the managed ones.
            DisableOrphanedSourcesOnSelf();
        }

        private AudioSource CreateChildSource(string childName)
        {
            // Reuses an existing child with the same name instead of adding a duplicate.
            Transform existing = transform.Find(childName);
            GameObject host = existing != null ? existing.gameObject : new GameObject(childName);
            if (existing == null)
            {
                host.transform.SetParent(transform, worldPositionStays: false);
            }
            AudioSource source = host.GetComponent<AudioSource>();
            if (source == null)
            {
                source = host.AddComponent<AudioSource>();
            }
            // Playback starts only from the methods here.
            source.playOnAwake = false;
            return source;
        }

        /// <summary>If duplicate components were left on this GO, silence extras.</summary>
        private void DisableOrphanedSourcesOnSelf()
        {
            // Only components on this GameObject are checked; the managed sources live on child
            // objects.
            foreach (AudioSource extra in GetComponents<AudioSource>())
            {
                if (extra == musicSource || extra == sfxSource || extra == victorySource)
                {
                    continue;
                }
                extra.Stop();
                extra.enabled = false;
                extra.playOnAwake = false;
            }
        }

        private static void Configure2DOutput(AudioSource source, int priority)
        {
            // With spatialBlend at 0 the source is fully 2D, so listener distance, rolloff and
            // Doppler do not change loudness; the bypass flags keep effects and reverb zones off
            // the clips.
            source.spatialBlend = 0f;
            source.dopplerLevel = 0f;
            source.reverbZoneMix = 0f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 1f;
            source.maxDistance = 500f;
            source.priority = priority;
            source.bypassEffects = true;
            source.bypassListenerEffects = true;
            source.bypassReverbZones = true;
        }

        /// <summary>
        /// Null arguments are stored as null; EnsureClipsLoaded fills them only on its next call,
        /// from Awake, Init or BeginTutorialMusic.
        /// </summary>
        public void SetClips(
            AudioClip background,
            AudioClip click,
            AudioClip goodMove,
            AudioClip cellDeleted,
            AudioClip unconnectedMove,
            AudioClip victory,
            AudioClip wrongMove)
        {
            backgroundMusic = background;
            clickSound = click;
            goodMoveSound = goodMove;
            cellDeletedSound = cellDeleted;
            unconnectedMoveSound = unconnectedMove;
            victorySound = victory;
            wrongMoveSound = wrongMove;
        }
    }
}
