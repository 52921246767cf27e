// The SelleRix scene and the Prefabs/Square cell prefab as the Unity project holds them (analysis B §8, A §8),
// built in code for the Unity stand-in. Inspector sprites are the blank placeholders in src/Assets/Resources.
using System.Reflection;
using Assets.Scripts.Scenes.SelleRix;
using Prefabs;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace SelleRix.Host
{
    public static class SceneBuilder
    {
        /// <summary>
        /// Registers the cell prefab and builds the scene as Unity loads it: the whole tree first (under inactive
        /// roots), then activation, so that Awake runs parent first with every object in place.
        /// </summary>
        public static DispatcherScript Build()
        {
            Player.RegisterPrefab("Prefabs/Square", BuildCellPrefab());

            // Unity's default 2D camera; the game derives the board's world rect from it (GameControllerScript
            // ConvertAreaPercentageInRectangle), so the board fills the screen's play band whatever the size.
            GameObject cameraGo = new GameObject("Main Camera");
            cameraGo.SetActive(false);
            cameraGo.tag = "MainCamera";
            cameraGo.transform.position = new Vector3(0f, 0f, -10f);
            Camera cam = cameraGo.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5f;
            cameraGo.AddComponent<AudioListener>();

            // The root sits at the world origin: the board under it lives in world space (UI below has root canvases).
            GameObject root = new GameObject("Dispatcher", typeof(RectTransform));
            root.SetActive(false);
            ((RectTransform)root.transform).anchorMin = Vector2.zero;
            ((RectTransform)root.transform).anchorMax = Vector2.zero;
            DispatcherScript disp = root.AddComponent<DispatcherScript>();
            BuildUpperMenu(root.transform);
            BuildGameController(root.transform);
            Controller<MenuControllerScript>(root.transform, "MenuController");
            Controller<SettingsControllerScript>(root.transform, "SettingsController");
            Controller<LoginProfileControllerScript>(root.transform, "LoginProfileController");

            cameraGo.SetActive(true);
            root.SetActive(true);
            return disp;
        }

        /// <summary>Prefabs/Square: HexaScript with Background1, Background2 (SpriteRenderer) and Text (TextMeshPro).</summary>
        public static GameObject BuildCellPrefab()
        {
            GameObject cell = new GameObject("Square");
            cell.SetActive(false);
            cell.AddComponent<HexaScript>();
            SpriteChild(cell.transform, "Background1", "PlayField/square");
            SpriteChild(cell.transform, "Background2", "PlayField/square");
            GameObject text = new GameObject("Text", typeof(RectTransform));
            text.transform.SetParent(cell.transform, false);
            TextMeshPro tmp = text.AddComponent<TextMeshPro>();
            tmp.alignment = TextAlignmentOptions.Center;
            cell.SetActive(true);
            return cell;
        }

        private static void BuildUpperMenu(Transform root)
        {
            GameObject upper = UiObject("UpperMenuController", root);
            Canvas canvas = upper.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = upper.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            scaler.matchWidthOrHeight = 0.5f;
            upper.AddComponent<GraphicRaycaster>();
            UpperMenuControllerScript upperScr = upper.AddComponent<UpperMenuControllerScript>();
            SetSprite(upperScr, "onlineStatusOnlineSprite", "UpperMenu/online");
            SetSprite(upperScr, "onlineStatusOfflineSprite", "UpperMenu/offline");
            SetSprite(upperScr, "scoreIconSprite", "UpperMenu/score_256x256");
            SetSprite(upperScr, "gameManagerSprite", "UpperMenu/game_manager");
            SetSprite(upperScr, "emptyMailboxSprite", "UpperMenu/mailbox_empty");
            SetSprite(upperScr, "fullMailboxSprite", "UpperMenu/mailbox_full");
            SetSprite(upperScr, "arcoringGameLogoSprite", "UpperMenu/arcoring_logo");

            // The top band above the awards bar (GameSettings.AwardsBarToYPercent = 95).
            GameObject panel = UiObject("UpperPanel", upper.transform);
            RectTransform panelRt = (RectTransform)panel.transform;
            panelRt.anchorMin = new Vector2(0f, 0.95f);
            panelRt.anchorMax = new Vector2(1f, 1f);
            panelRt.offsetMin = Vector2.zero;
            panelRt.offsetMax = Vector2.zero;
            panel.AddComponent<Image>();

            // Mailbox, game manager, logo and online icon are created by UpperMenuControllerScript itself.
            ButtonObject("SettingsButton", panel.transform);
            ButtonObject("LoginProfileButton", panel.transform);
            ButtonObject("MenuButton", panel.transform).onClick.AddListener(upperScr.MenuButtonClick);
            UiObject("LevelInfo", panel.transform).AddComponent<TextMeshProUGUI>();
        }

        private static void BuildGameController(Transform root)
        {
            GameObject gc = new GameObject("GameController");
            gc.transform.SetParent(root, false);
            gc.AddComponent<GameControllerScript>();
            new GameObject("EndOfGamePositivEffect").transform.SetParent(gc.transform, false);
            SpriteChild(gc.transform, "FocusLens", "PlayField/target");
            Field(gc.transform, "PlayField");
            Field(gc.transform, "ChoiceField");
        }

        private static void Field(Transform parent, string name)
        {
            GameObject field = new GameObject(name);
            field.transform.SetParent(parent, false);
            FieldScript fs = field.AddComponent<FieldScript>();
            fs.BackgroundGO = SpriteChild(field.transform, "Background", "PlayField/square");
        }

        /// <summary>A controller object that is inactive at load (its OnEnable needs the dispatcher's Init first).</summary>
        private static void Controller<T>(Transform root, string name) where T : MonoBehaviour
        {
            GameObject go = UiObject(name, root);
            go.SetActive(false);
            go.AddComponent<T>();
        }

        private static GameObject SpriteChild(Transform parent, string name, string spritePath)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(spritePath);
            return go;
        }

        private static GameObject UiObject(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            return go;
        }

        private static Button ButtonObject(string name, Transform parent)
        {
            GameObject go = UiObject(name, parent);
            Image image = go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            button.targetGraphic = image;
            return button;
        }

        private static void SetSprite(object target, string field, string spritePath)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(target, Resources.Load<Sprite>(spritePath));
        }
    }
}
