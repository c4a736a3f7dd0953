using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace ValtaRa
{
    /// <summary>
    /// Plays the game's sounds, by cue name, and its two music loops. Each cue is the sound
    /// effect Content/Sounds/&lt;cue&gt;; 3D cues are placed relative to the listener. Sounds are
    /// played from the update worker threads too, so every call takes the same lock.
    /// </summary>
    public static class SoundMgr
    {
        static readonly string[] cueNames =
        {
            "Space Gun", "Space Gun Spread", "Space Gun Overheat", "HP Low Warning",
            "Arcade Action 03", "Explosion", "Enemy Spawn", "Arcade Power Up 03"
        };

        static readonly object locker = new object();
        static ContentManager content;
        static Dictionary<string, SoundEffect> cues = new Dictionary<string, SoundEffect>();
        static List<SoundEffectInstance> playing3D = new List<SoundEffectInstance>();
        static AudioListener listener = new AudioListener();
        static AudioEmitter emitter = new AudioEmitter();

        static SoundEffectInstance menuMusic;
        static SoundEffectInstance gameplayMusic;
        static SoundEffectInstance currentMusic;

        public static bool MusicMuted { get; private set; }

        public static void Initialize()
        {
            content = new ContentManager(new GameServiceContainer(), "Content");
            foreach (string cue in cueNames)
            {
                cues[cue] = content.Load<SoundEffect>("Sounds/" + cue);
            }

            menuMusic = content.Load<SoundEffect>("Sounds/Menu Music").CreateInstance();
            gameplayMusic = content.Load<SoundEffect>("Sounds/Gameplay Music").CreateInstance();
            menuMusic.IsLooped = true;
            gameplayMusic.IsLooped = true;
        }

        /// <summary>
        /// Releases the 3D sounds that have finished.
        /// </summary>
        public static void Update()
        {
            lock (locker)
            {
                for (int i = playing3D.Count - 1; i >= 0; i--)
                {
                    if (playing3D[i].State == SoundState.Stopped)
                    {
                        playing3D[i].Dispose();
                        playing3D.RemoveAt(i);
                    }
                }
            }
        }

        public static void Dispose()
        {
            lock (locker)
            {
                foreach (SoundEffectInstance instance in playing3D)
                {
                    instance.Dispose();
                }
                playing3D.Clear();
                currentMusic = null;
                content.Unload();
            }
        }

        public static void PlayMenuMusic()
        {
            playMusic(menuMusic);
        }

        public static void PlayGameplayMusic()
        {
            playMusic(gameplayMusic);
        }

        /// <summary>
        /// Muted music keeps playing silently, so unmuting resumes the current loop.
        /// </summary>
        public static void MuteMusic(bool mute)
        {
            lock (locker)
            {
                MusicMuted = mute;
                if (currentMusic != null)
                {
                    currentMusic.Volume = mute ? 0f : 1f;
                }
            }
        }

        public static void PlaySound(string cue)
        {
            lock (locker)
            {
                cues[cue].Play();
            }
        }

        public static void PlaySound3D(string cue, Vector3 position)
        {
            PlaySound3D(cue, position, null, 0f);
        }

        /// <summary>
        /// The one cue variable is "SetPitch", in semitones: -12 plays the cue an octave down.
        /// </summary>
        public static void PlaySound3D(string cue, Vector3 position, string variable, float value)
        {
            lock (locker)
            {
                SoundEffectInstance instance = cues[cue].CreateInstance();
                if (variable == "SetPitch")
                {
                    instance.Pitch = MathHelper.Clamp(value / 12f, -1f, 1f);
                }
                emitter.Position = position;
                try
                {
                    // The instance has a voice to place only once it plays.
                    instance.Play();
                    instance.Apply3D(listener, emitter);
                    playing3D.Add(instance);
                }
                catch (InstancePlayLimitException)
                {
                    // As with PlaySound, a cue that finds every voice busy is not heard.
                    instance.Dispose();
                }
            }
        }

        public static void UpdateListenerPosition(Vector3 position)
        {
            lock (locker)
            {
                listener.Position = position;
            }
        }

        static void playMusic(SoundEffectInstance music)
        {
            lock (locker)
            {
                if (currentMusic == music)
                {
                    return;
                }
                if (currentMusic != null)
                {
                    currentMusic.Stop();
                }
                currentMusic = music;
                currentMusic.Volume = MusicMuted ? 0f : 1f;
                currentMusic.Play();
            }
        }
    }
}
