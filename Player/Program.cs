using System;
using System.IO;
using System.Reflection;
using I2.Loc;
using Pelrimex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The Unity player's part: the scenes and addressable content are registered, the
    /// [RuntimeInitializeOnLoadMethod] methods run, scene 0 loads; then the typed commands are read
    /// from standard input, one a line, each followed by one frame. At the end of input (or once
    /// Application.Quit was called) the game quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Engine.RegisterScene(0, "Bootstrap", BootstrapScene.Build);
            Engine.RegisterScene(1, "MainMenu", MainMenuScene.Build);
            Engine.RegisterScene(2, "Game", GameScene.Build);
            Content.Register();
            LocalizationManager.LoadTerms(Path.Combine(AppContext.BaseDirectory, "Terms.tsv"));

            Engine.RunInitializeMethods(typeof(GlobalManager).Assembly);
            SceneManager.LoadScene(0, LoadSceneMode.Single);
            WaitForLoading();

            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    Commands.Run(line);
                }
                catch (Exception e)
                {
                    // As in Unity, an exception in a script called by input is logged and the game goes on.
                    Debug.LogException(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
                }
                Engine.Frame();
            }
            Engine.Quit();
            return 0;
        }

        /// <summary>
        /// The player sees nothing until the loading overlay is gone: frames run until no load is in
        /// progress and the overlay has faded out (at most ten seconds).
        /// </summary>
        static void WaitForLoading()
        {
            for (int frame = 0; frame < 600; frame++)
            {
                Engine.Frame();
                if (!AddressableManager.Loading && !GlobalManager.LoadingCanvas.gameObject.activeSelf) return;
            }
            Console.WriteLine("Still loading after 10 seconds");
        }
    }
}
