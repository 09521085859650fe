// The start: does the Unity player's part and no more. It sets the data folder, loads the first
// level, builds the objects of the levels it hosts (as their scenes would hold them), runs frames,
// and turns typed commands into the clicks a player would make on those levels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Accounts.UI;
using Galtenor.Engine.Metagames;
using Galtenor.TitleScreen;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All members are static and share one process: launchers is filled by BuildUserMenu and read by
/// the launch command, so the two only meet through that dictionary.
/// </summary>
public static class Program
{
    /// <summary>
    /// The first level gets this many frames before the first prompt, and so does every command
    /// except frames (its own count) and an unknown word (none).
    /// </summary>
    private const int FramesPerCommand = 60;

    // The user menu's launch buttons; the menu's Launch calls only the environment, so a launch
    // typed after the metagame's level has replaced the menu still reaches the game's own check.
    private static readonly Dictionary<MetagameKind, MetagameLauncher> launchers = new Dictionary<MetagameKind, MetagameLauncher>();

    /// <summary>
    /// Arguments are optional and positional: args[0] picks the first level (TitleScreen when
    /// absent) and args[1] the data folder (.cogtraining under the user profile when absent); the
    /// return is 0 whenever the loop ends.
    /// </summary>
    public static int Main(string[] args)
    {
        string level = args.Length > 0 ? args[0] : "TitleScreen";
        Host.PersistentDataPath = args.Length > 1 ? args[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cogtraining");
        Console.WriteLine("data folder: " + Application.persistentDataPath);
        // The handler is subscribed before the first LoadLevel, so that first level is built by
        // BuildLevel like every later one.
        Host.LevelLoading += BuildLevel;
        Application.LoadLevel(level);
        Host.RunFrames(FramesPerCommand);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // At most three words are kept, so the third keeps its inner spaces: "name 2 Ann Lee"
            // gives "name", "2" and "Ann Lee".
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "quit")
                break;
            // A failing command prints its message (the inner exception's when there is one) and
            // skips its frames; the loop goes on to the next line.
            try
            {
                int frames = Command(words);
                Host.RunFrames(frames);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
        }
        // Reached on end of input as well as on quit.
        Host.Quit();
        return 0;
    }

    /// <summary>
    /// Returns how many frames to run after the command; a missing or non-numeric N throws here and
    /// Main prints it.
    /// </summary>
    private static int Command(string[] w)
    {
        switch (w[0])
        {
            case "click":
                // Button 0 is only queued as down; whatever the loaded level does with a click
                // happens in the frames Main runs next.
                Host.MouseButtonsDown.Add(0);
                break;
            case "users":
                // Rows are numbered from 1, top row first, the numbering the name, login and
                // delete commands take.
                var rows = Rows();
                for (int i = 0; i < rows.Length; i++)
                    Console.WriteLine("{0}: {1} (id {2})", i + 1, rows[i].nameField.text, rows[i].User.Id);
                if (rows.Length == 0)
                    Console.WriteLine("no users");
                break;
            case "new":
                Find<UsersList>().CreateUser();
                break;
            case "name":
                // N is 1-based, so "name 1 Ann" edits Rows()[0]; with no TEXT the field is set to
                // the empty string.
                Rows()[int.Parse(w[1]) - 1].nameField.text = w.Length > 2 ? w[2] : "";
                break;
            case "login":
                Rows()[int.Parse(w[1]) - 1].Login();
                break;
            case "delete":
                Rows()[int.Parse(w[1]) - 1].Delete();
                break;
            case "menu":
                var menu = Find<UserMenuController>();
                Console.WriteLine(menu.usernameText.text);
                Console.WriteLine(menu.lastDifficultyParamsText.text);
                break;
            case "export":
                Find<UserMenuController>().ExportLogsToCSV();
                break;
            case "launch":
                // Case is ignored; a kind with no launcher (Unknown, or any kind before the user
                // menu was ever built) throws from the dictionary.
                var kind = (MetagameKind)Enum.Parse(typeof(MetagameKind), w[1], true);
                launchers[kind].Launch();
                break;
            case "frames":
                // Only returns the count; nothing else happens in this frame batch.
                return int.Parse(w[1]);
            default:
                Console.WriteLine("commands: click, users, new, name N TEXT, login N, delete N, menu, export, launch KIND, frames N, quit");
                return 0;
        }
        return FramesPerCommand;
    }

    /// <summary>
    /// Throwing here turns a command typed on the wrong level into a "not on this level" line
    /// instead of a null dereference.
    /// </summary>
    private static T Find<T>() where T : UnityEngine.Object
    {
        T found = UnityEngine.Object.FindObjectOfType<T>();
        if (found == null)
            throw new InvalidOperationException("not on this level: " + typeof(T).Name);
        return found;
    }

    // The user rows in the order the list lays them out, top first.
    private static UserLoginPanel[] Rows()
    {
        // Called for its throw alone: off the Login level the user list is missing and the command
        // fails before any row lookup.
        Find<UsersList>();
        // FindObjectsOfType returns active objects only, so the inactive prefab row is never
        // listed; a larger anchored y sorts first.
        return UnityEngine.Object.FindObjectsOfType<UserLoginPanel>()
            .OrderByDescending(p => ((RectTransform)p.transform).anchoredPosition.y).ToArray();
    }

    /// <summary>
    /// Only the three named levels get objects; any other name is reported and left empty.
    /// </summary>
    private static void BuildLevel(string name)
    {
        switch (name)
        {
            case "TitleScreen":
                BuildTitleScreen();
                break;
            case "Login":
                BuildLogin();
                break;
            case "UserMenu":
                BuildUserMenu();
                break;
            default:
                Console.WriteLine("level loaded: " + name + " (not hosted here)");
                return;
        }
        Console.WriteLine("level loaded: " + name);
    }

    private static void BuildTitleScreen()
    {
        // Each object is built inactive and wired before SetActive(true), so its components wake
        // with their fields already set.
        var transitionObject = new GameObject("SceneTransition");
        transitionObject.SetActive(false);
        transitionObject.AddComponent<MeshRenderer>();
        var transition = transitionObject.AddComponent<SceneTransition>();
        transition.sceneTransitionMaterial = new Material((Material)null);
        transition.ausFadeIn = transitionObject.AddComponent<AudioSource>();
        transition.ausFadeOut = new GameObject("FadeOutSound").AddComponent<AudioSource>();
        // Once the fade-in ends, the title hands over to Prinoza, which BuildLevel reports as not
        // hosted here.
        transition.loadLevelOnFadein = Galtenor.Engine.GaltenorLevel.Prinoza;

        var title = new GameObject("TitleScreen");
        title.SetActive(false);
        title.AddComponent<AudioSource>();
        var animation = title.AddComponent<GUI_TitleScreen_Animation>();
        animation.rendererLine = new GameObject("Line").AddComponent<MeshRenderer>();
        animation.imageLogo = new GameObject("Logo").AddComponent<Image>();
        animation.text = new GameObject("Text").AddComponent<Image>();
        animation.text_text = new GameObject("TextText").AddComponent<Image>();
        animation.headphonesImage = new GameObject("Headphones").AddComponent<Image>();
        animation.sceneTransition = transition;
        title.AddComponent<TitleScreenController>().guiAnimator = animation;

        // The transition wakes before the title screen that refers to it.
        transitionObject.SetActive(true);
        title.SetActive(true);
    }

    private static void BuildLogin()
    {
        // The row prefab sits under an inactive holder, as a prefab asset would: it never wakes.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var row = new GameObject("UserLoginPanel");
        var rowRect = row.AddComponent<RectTransform>();
        rowRect.sizeDelta = new Vector2(400f, 80f);
        row.transform.SetParent(prefabs.transform);
        var nameField = new GameObject("Name").AddComponent<InputField>();
        nameField.transform.SetParent(row.transform);
        row.AddComponent<UserLoginPanel>().nameField = nameField;

        // Built inactive like the title objects, so UsersList wakes with its content rect and row
        // prefab already assigned.
        var list = new GameObject("UsersList");
        list.SetActive(false);
        var usersList = list.AddComponent<UsersList>();
        usersList.contentRect = new GameObject("Content").AddComponent<RectTransform>();
        usersList.contentRect.sizeDelta = new Vector2(420f, 0f);
        usersList.userLoginPanelPrefab = rowRect;
        list.SetActive(true);
    }

    private static void BuildUserMenu()
    {
        var menuObject = new GameObject("UserMenu");
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<UserMenuController>();
        menu.usernameText = new GameObject("UserName").AddComponent<Text>();
        menu.lastDifficultyParamsText = new GameObject("DifficultyParams").AddComponent<Text>();
        // One launcher per kind except Unknown; loading the user menu again overwrites each entry
        // with the new level's launcher.
        foreach (MetagameKind kind in Enum.GetValues(typeof(MetagameKind)))
        {
            if (kind == MetagameKind.Unknown)
                continue;
            var launcher = new GameObject("Launch" + kind).AddComponent<MetagameLauncher>();
            launcher.userMenuController = menu;
            launcher.kind = kind;
            launchers[kind] = launcher;
        }
        // The menu wakes only after its texts and every launcher exist.
        menuObject.SetActive(true);
    }
}
