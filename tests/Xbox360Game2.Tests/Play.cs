using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

// Every test drives one real game, and the game keeps itself and the keyboard in statics.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Xbox360Game2.Tests
{
    /// <summary>
    /// Runs a real Game1 as Program.Main does, one frame at a time, and presses keys the way a
    /// player would. Each instance starts like a new process of the game.
    /// </summary>
    sealed class Play : IDisposable
    {
        public const string SaveContainer = "QuadaFen", SaveFile = "ObnoRel.sav";

        public readonly Game1 Game;

        public Play(bool keepSave = false)
        {
            if (!keepSave)
                DeleteSave();
            typeof(Menu_system).GetField("s_bFirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            Guide.IsTrialMode = true;
            // MonoGame closes the audio device when a game is disposed but keeps its flag set.
            FieldInfo audio = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            audio.SetValue(null, Enum.ToObject(audio.FieldType, 0));
            Game = new Game1();
            Frame();
        }

        public StateMachine Fsm { get { return Game.GetFSM(); } }
        public BaseGameState State { get { return Fsm.getState(); } }

        public void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>Runs frames until the condition holds or the time is up; returns the condition.</summary>
        public bool Until(Func<bool> condition, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                Frame();
            }
            return true;
        }

        public void Seconds(double seconds)
        {
            Until(() => false, seconds);
        }

        public void Hold(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>Presses and releases each key in turn.</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Hold(key);
                Frame(2);
                Hold();
                Frame(2);
            }
        }

        /// <summary>Presses and releases the pad's Start button.</summary>
        public void PressStart(VirtualPad pad)
        {
            pad.Start(true);
            Frame(2);
            pad.Start(false);
            Frame(2);
        }

        /// <summary>Skips the logo and waits for the title, as a player pressing Escape.</summary>
        public void ToTitle()
        {
            Press(Keys.Escape);
            Until(() => State == Fsm.TitleState, 5);
            Frame(2);
        }

        /// <summary>Past the logo and the press-start row, to the main menu.</summary>
        public void ToMainMenu()
        {
            ToTitle();
            Press(Keys.Space);
        }

        public Menu_system MenuSystem
        {
            get
            {
                if (State == Fsm.MainState)
                    return Get<Menu_system>(Fsm.MainState, "m_PauseMenu");
                return Get<Menu_system>(Fsm.TitleState, "m_theMenu");
            }
        }

        public Menu Menu { get { return Get<Menu>(MenuSystem, "currentMenu"); } }
        public Menu_item Selected { get { return Menu.getSelectedItem(); } }

        /// <summary>Moves the cursor down, or else up, to the row and selects it.</summary>
        public void Choose(menu_IDs id)
        {
            for (int i = 0; i < 8 && Selected.ID != id; i++)
                Press(Keys.Down);
            for (int i = 0; i < 8 && Selected.ID != id; i++)
                Press(Keys.Up);
            Xunit.Assert.Equal(id, Selected.ID);
            Press(Keys.Space);
        }

        /// <summary>From the title's press-start row to a match with the stored setup.</summary>
        public void BeginMatch()
        {
            ToMainMenu();
            Choose(menu_IDs.menu_start);
            Choose(menu_IDs.menu_go);
            Until(() => State == Fsm.MainState, 2);
        }

        public T Main<T>(string field)
        {
            return Get<T>(Fsm.MainState, field);
        }

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(owner, value);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(owner, args);
        }

        public static void DeleteSave()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(Path.Combine(SaveContainer, SaveFile)))
                    store.DeleteFile(Path.Combine(SaveContainer, SaveFile));
            }
        }

        public static Game1.SaveGameData ReadSave()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(Path.Combine(SaveContainer, SaveFile), FileMode.Open))
            {
                return (Game1.SaveGameData)new XmlSerializer(typeof(Game1.SaveGameData)).Deserialize(stream);
            }
        }

        /// <summary>A save as the game writes it, with the given version and music volume.</summary>
        public static void WriteSave(int version, int musicVol)
        {
            Game1.SaveGameData data = new Game1.SaveGameData();
            data.iVersion = version;
            data.iMusicVol = musicVol;
            data.iSoundVol = 100;
            data.bVibration = true;
            data.xScreenDimUnit = Microsoft.Xna.Framework.Vector2.One;
            data.iAISelection = 1;
            data.iScoreSelection = 1;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(SaveContainer);
                using (Stream stream = store.CreateFile(Path.Combine(SaveContainer, SaveFile)))
                    new XmlSerializer(typeof(Game1.SaveGameData)).Serialize(stream, data);
            }
        }

        public void Dispose()
        {
            Hold();
            MediaPlayer.Stop();
            Game.Dispose();
        }
    }

    /// <summary>
    /// A game pad made with SDL's virtual joysticks and handed to MonoGame as if it had been
    /// plugged in, so that a test can press its Start button. The first one made is
    /// PlayerIndex.One, the next PlayerIndex.Two; dispose them in the reverse order.
    /// </summary>
    sealed class VirtualPad : IDisposable
    {
        const string Sdl = "libSDL2-2.0.so.0";
        // A virtual game controller with no button mask takes its buttons in SDL's order, where
        // Start is the seventh.
        const int GameControllerType = 1, StartButton = 6;

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();

        readonly int m_iDevice;
        readonly IntPtr m_Joystick;

        public VirtualPad()
        {
            m_iDevice = SDL_JoystickAttachVirtual(GameControllerType, 6, 15, 0);
            m_Joystick = SDL_JoystickOpen(m_iDevice);
            CallGamePad("AddDevice", m_iDevice);
        }

        public void Start(bool bDown)
        {
            SDL_JoystickSetVirtualButton(m_Joystick, StartButton, (byte)(bDown ? 1 : 0));
            SDL_JoystickUpdate();
        }

        public void Dispose()
        {
            CallGamePad("RemoveDevice", SDL_JoystickInstanceID(m_Joystick));
            SDL_JoystickClose(m_Joystick);
            SDL_JoystickDetachVirtual(m_iDevice);
        }

        static void CallGamePad(string method, int id)
        {
            typeof(GamePad).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { id });
        }
    }
}
