using System;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Modal layer of the "Manage games" panel: confirm box, name prompts, the context menu and the
    /// save / share / load forms with their save-kind radio rows. One form at a time; OK hides the
    /// layer first and then hands the entered values to the caller.
    /// </summary>
    public class UserGamesContextOverlay
    {
        private static readonly GameSaveKind[] Kinds =
        {
            GameSaveKind.TaskOnly,
            GameSaveKind.WithSolution,
            GameSaveKind.WithState
        };

        /// <summary>Row names start with "SaveKind" so the scaffold applies its radio-row metrics.</summary>
        private static readonly string[] KindRowNames = { "SaveKindTask", "SaveKindSolution", "SaveKindState" };

        private static readonly string[] KindLabelKeys =
        {
            "panel.save_kind_task",
            "panel.save_kind_solution",
            "panel.save_kind_state"
        };

        private readonly RectTransform root;
        private readonly RectTransform box;
        private readonly SelleRixDialogInputScope parentScope;
        private readonly SelleRixDialogInputScope scope;
        private readonly Action onStateChanged;
        private DialogLayoutMetrics metrics;

        // Save-kind choice of the open form.
        private SaveKindUiState kindState;
        private GameSaveKind chosenKind;
        private bool currentGameOnly;
        private readonly SelleRixUgUiDialogScaffold.RadioRowResult[] kindRows =
            new SelleRixUgUiDialogScaffold.RadioRowResult[3];

        // Message field of the open form; it shows the list or the game message (see SaveMessageFieldChoice).
        private TMP_InputField msgInput;
        private TextMeshProUGUI msgLabel;
        private bool msgShowsToggle;
        private bool msgShowsGameMessage;
        private string listMsgValue;
        private string gameMsgValue;

        public UserGamesContextOverlay(RectTransform contentRoot, SelleRixDialogInputScope scope, DialogLayoutMetrics metrics,
            Action onStateChanged)
        {
            parentScope = scope;
            this.metrics = metrics;
            this.onStateChanged = onStateChanged;

            GameObject rootGo = new GameObject("UserGamesContextOverlay", typeof(RectTransform));
            root = rootGo.GetComponent<RectTransform>();
            root.SetParent(contentRoot, false);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;
            Image dim = rootGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(dim, SelleRixUiStyleProvider.Current.ModalOverlay);
            dim.raycastTarget = true;

            GameObject boxGo = new GameObject("ContextBox", typeof(RectTransform));
            box = boxGo.GetComponent<RectTransform>();
            box.SetParent(root, false);
            box.anchorMin = new Vector2(0.06f, 0.5f);
            box.anchorMax = new Vector2(0.94f, 0.5f);
            box.pivot = new Vector2(0.5f, 0.5f);
            SelleRixUgUiStyles.ApplyPanelBackground(boxGo.AddComponent<Image>());
            VerticalLayoutGroup column = boxGo.AddComponent<VerticalLayoutGroup>();
            column.childAlignment = TextAnchor.UpperCenter;
            column.childControlWidth = true;
            column.childControlHeight = true;
            column.childForceExpandWidth = true;
            column.childForceExpandHeight = false;
            ContentSizeFitter fitter = boxGo.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            this.scope = SelleRixDialogInputScope.Attach(box);
            rootGo.SetActive(false);
        }

        public bool IsVisible
        {
            get { return root != null && root.gameObject.activeSelf; }
        }

        public void Hide()
        {
            if (!IsVisible)
            {
                return;
            }

            scope.Deactivate();
            root.gameObject.SetActive(false);
            if (parentScope != null && parentScope.IsActive)
            {
                parentScope.FocusFirst();
            }

            onStateChanged?.Invoke();
        }

        public void SetMetrics(DialogLayoutMetrics metrics)
        {
            this.metrics = metrics;
            if (IsVisible)
            {
                SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(box, metrics);
            }
        }

        public void ShowConfirm(string message, Action onYes, Action onNo)
        {
            BeginForm(null);
            TextMeshProUGUI text = SelleRixUgUiDialogScaffold.CreateLabel(box, "ConfirmText", metrics, FontStyles.Normal,
                TextAlignmentOptions.TopLeft);
            SelleRixUgUiStyles.ApplyBodyLabel(text);
            SelleRixUgUiStyles.SetWordWrapping(text, true);
            text.text = message ?? "";
            LayoutElement textLayout = text.GetComponent<LayoutElement>();
            textLayout.minHeight = metrics.LabelRowHeight * 2f;
            textLayout.preferredHeight = metrics.LabelRowHeight * 3f;
            textLayout.flexibleHeight = 1f;

            Button no = AddButtonRow(HexLocalization.Get("panel.no"), delegate
            {
                Hide();
                onNo?.Invoke();
            }, HexLocalization.Get("panel.yes"), delegate
            {
                Hide();
                onYes?.Invoke();
            });
            scope.SetCancelAction(delegate
            {
                Hide();
                onNo?.Invoke();
            });
            Show(no);
        }

        public void ShowNamePrompt(string title, string defaultText, Action<string> onOk)
        {
            BeginForm(title);
            TMP_InputField nameInput = AddTextField("NameField", null, defaultText);
            AddOkCancelRow(delegate
            {
                string name = nameInput.text;
                Hide();
                onOk?.Invoke(name);
            });
            Show(nameInput);
        }

        public void ShowNameMsgPrompt(string title, string defaultName, string defaultMsg, Action<string, string> onOk)
        {
            BeginForm(title);
            TMP_InputField nameInput = AddTextField("NameField", null, defaultName);
            TMP_InputField listMsgInput = AddTextField("MsgField", HexLocalization.Get(SaveMessageFieldChoice.ListMessageLabelKey),
                defaultMsg);
            AddOkCancelRow(delegate
            {
                string name = nameInput.text;
                string msg = listMsgInput.text;
                Hide();
                onOk?.Invoke(name, msg);
            });
            Show(nameInput);
        }

        public void ShowActionMenu(UserGamesContextMenuItem[] items, Action<UserGamesContextMenuItem> onPick)
        {
            BeginForm(null);
            Button first = null;
            foreach (UserGamesContextMenuItem item in items)
            {
                UserGamesContextMenuItem picked = item;
                Button button = SelleRixUgUiDialogScaffold.CreateActionButton(box, "Action" + item, HexLocalization.Get(MenuItemKey(item)),
                    delegate
                    {
                        Hide();
                        onPick?.Invoke(picked);
                    }, metrics, scope);
                if (first == null)
                {
                    first = button;
                }
            }

            Button cancel = SelleRixUgUiDialogScaffold.CreateActionButton(box, "CancelButton", HexLocalization.Get("panel.cancel"),
                Hide, metrics, scope);
            Show(first ?? cancel);
        }

        /// <summary>Save the play field: file name, message, save kind, and "current game only" while a list is open.</summary>
        public void ShowSaveForm(string defaultName, string listMsg, string gameMsg, SaveKindUiState state, GameSaveKind selected,
            Action<string, string, GameSaveKind, bool> onOk)
        {
            BeginForm(null);
            TMP_InputField nameInput = AddTextField("NameField", HexLocalization.Get("panel.name_label"), defaultName);
            AddMessageField(state.ShowCurrentGameOnly, state.DefaultCurrentGameOnly, listMsg, gameMsg);
            AddKindChoice(state, selected, state.ShowCurrentGameOnly);
            AddOkCancelRow(delegate
            {
                string name = nameInput.text;
                string msg = msgInput.text;
                GameSaveKind kind = chosenKind;
                bool onlyCurrent = currentGameOnly;
                Hide();
                onOk?.Invoke(name, msg, kind, onlyCurrent);
            });
            Show(nameInput);
        }

        /// <summary>
        /// Share or QR: message and save kind. <paramref name="fromPlayfield"/> is true when the play field is
        /// shared; only then "current game only" is offered (a stored file is shared as it is).
        /// </summary>
        public void ShowShareForm(string listMsg, string gameMsg, SaveKindUiState state, GameSaveKind selected,
            Action<string, GameSaveKind, bool> onOk, bool fromPlayfield)
        {
            BeginForm(null);
            bool offerCurrentGameOnly = fromPlayfield && state.ShowCurrentGameOnly;
            AddMessageField(offerCurrentGameOnly, state.DefaultCurrentGameOnly, listMsg, gameMsg);
            AddKindChoice(state, selected, offerCurrentGameOnly);
            AddOkCancelRow(delegate
            {
                string msg = msgInput.text;
                GameSaveKind kind = chosenKind;
                bool onlyCurrent = currentGameOnly;
                Hide();
                onOk?.Invoke(msg, kind, onlyCurrent);
            });
            Show(msgInput);
        }

        public void ShowLoadForm(SaveKindUiState state, GameSaveKind selected, Action<GameSaveKind> onOk)
        {
            BeginForm(null);
            AddKindChoice(state, selected, false);
            Button cancel = AddOkCancelRow(delegate
            {
                GameSaveKind kind = chosenKind;
                Hide();
                onOk?.Invoke(kind);
            });
            Show(cancel);
        }

        // ------------------------------------------------------------------ form building

        private void BeginForm(string title)
        {
            for (int i = box.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(box.GetChild(i).gameObject);
            }

            msgInput = null;
            currentGameOnly = false;
            scope.ClearRegistrations();
            scope.SetCancelAction(Hide);
            if (!string.IsNullOrEmpty(title))
            {
                SelleRixUgUiDialogScaffold.CreateTitle(box, "Title", title, metrics);
            }
        }

        private void Show(Selectable firstFocus)
        {
            scope.SetFirstFocus(firstFocus);
            root.gameObject.SetActive(true);
            root.SetAsLastSibling();
            SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(box, metrics);
            scope.Activate();
            onStateChanged?.Invoke();
        }

        private TMP_InputField AddTextField(string name, string label, string value)
        {
            if (label != null)
            {
                AddFieldLabel(name, label);
            }

            TMP_InputField input = SelleRixUgUiDialogScaffold.CreateTextFieldRow(box, name, metrics, scope);
            input.text = value ?? "";
            return input;
        }

        private TextMeshProUGUI AddFieldLabel(string fieldName, string label)
        {
            TextMeshProUGUI labelText = SelleRixUgUiDialogScaffold.CreateLabel(box, fieldName + "Label", metrics, FontStyles.Normal,
                TextAlignmentOptions.Left);
            SelleRixUgUiStyles.ApplyBodyLabel(labelText);
            labelText.text = label;
            return labelText;
        }

        /// <summary>Cancel and OK buttons; returns Cancel.</summary>
        private Button AddOkCancelRow(Action onOk)
        {
            return AddButtonRow(HexLocalization.Get("panel.cancel"), Hide, HexLocalization.Get("panel.ok"), onOk);
        }

        /// <summary>Cancel-side button left, OK-side button right; returns the left one.</summary>
        private Button AddButtonRow(string leftLabel, Action onLeft, string rightLabel, Action onRight)
        {
            RectTransform row = SelleRixUgUiDialogScaffold.CreateHorizontalRow(box, "ButtonRow", metrics);
            Button left = SelleRixUgUiDialogScaffold.CreateActionButton(row, "CancelButton", leftLabel, onLeft, metrics, scope);
            Button right = SelleRixUgUiDialogScaffold.CreateActionButton(row, "OkButton", rightLabel, onRight, metrics, scope);
            left.GetComponent<LayoutElement>().flexibleWidth = 1f;
            right.GetComponent<LayoutElement>().flexibleWidth = 1f;
            return left;
        }

        private void AddMessageField(bool showToggle, bool defaultCurrentGameOnly, string listMsg, string gameMsg)
        {
            msgShowsToggle = showToggle;
            currentGameOnly = showToggle && defaultCurrentGameOnly;
            listMsgValue = listMsg ?? "";
            gameMsgValue = gameMsg ?? "";
            msgLabel = AddFieldLabel("MsgField", "");
            msgInput = AddTextField("MsgField", null, "");
            ShowMessageChoice();
        }

        private void ShowMessageChoice()
        {
            msgShowsGameMessage = !msgShowsToggle || currentGameOnly;
            msgLabel.text = HexLocalization.Get(SaveMessageFieldChoice.LabelKey(msgShowsToggle, currentGameOnly));
            msgInput.text = SaveMessageFieldChoice.ResolveFieldValue(msgShowsToggle, currentGameOnly, listMsgValue, gameMsgValue);
        }

        private void AddKindChoice(SaveKindUiState state, GameSaveKind selected, bool offerCurrentGameOnly)
        {
            kindState = state;
            chosenKind = selected;
            if (!offerCurrentGameOnly)
            {
                currentGameOnly = false;
            }

            GameObject section = SelleRixUgUiDialogScaffold.CreateVerticalSection(box, "SaveKindGroup", metrics, TextAnchor.UpperLeft);
            ToggleGroup group = section.AddComponent<ToggleGroup>();
            for (int i = 0; i < Kinds.Length; i++)
            {
                GameSaveKind kind = Kinds[i];
                kindRows[i] = SelleRixUgUiDialogScaffold.CreateRadioRow(section.transform, KindRowNames[i],
                    HexLocalization.Get(KindLabelKeys[i]), group, metrics, scope);
                kindRows[i].Toggle.onValueChanged.AddListener(delegate(bool on)
                {
                    if (on)
                    {
                        chosenKind = kind;
                    }
                });
            }

            if (offerCurrentGameOnly)
            {
                SelleRixUgUiDialogScaffold.RadioRowResult only = SelleRixUgUiDialogScaffold.CreateRadioRow(box,
                    "SaveKindCurrentGameOnly", HexLocalization.Get("panel.current_game_only"), null, metrics, scope);
                only.Toggle.isOn = currentGameOnly;
                only.Toggle.onValueChanged.AddListener(OnCurrentGameOnlyChanged);
            }

            RefreshKindChoice();
        }

        private void OnCurrentGameOnlyChanged(bool on)
        {
            if (msgInput != null)
            {
                if (msgShowsGameMessage)
                {
                    gameMsgValue = msgInput.text;
                }
                else
                {
                    listMsgValue = msgInput.text;
                }
            }

            currentGameOnly = on;
            if (msgInput != null)
            {
                ShowMessageChoice();
            }

            RefreshKindChoice();
        }

        /// <summary>Shows and enables the kind rows; an unselectable choice moves to state, then solution, then task.</summary>
        private void RefreshKindChoice()
        {
            if (!CanSelect(chosenKind))
            {
                chosenKind = CanSelect(GameSaveKind.WithState) ? GameSaveKind.WithState
                    : CanSelect(GameSaveKind.WithSolution) ? GameSaveKind.WithSolution
                    : GameSaveKind.TaskOnly;
            }

            for (int i = 0; i < Kinds.Length; i++)
            {
                kindRows[i].Row.gameObject.SetActive(IsShown(Kinds[i]));
                SelleRixUgUiDialogScaffold.ApplyRadioInteractable(kindRows[i], CanSelect(Kinds[i]));
            }

            // The chosen row first: its group then switches the other rows off.
            kindRows[Array.IndexOf(Kinds, chosenKind)].Toggle.SetIsOnWithoutNotify(true);
            for (int i = 0; i < Kinds.Length; i++)
            {
                if (Kinds[i] != chosenKind)
                {
                    kindRows[i].Toggle.SetIsOnWithoutNotify(false);
                }
            }
        }

        private bool IsShown(GameSaveKind kind)
        {
            if (!kindState.Visible)
            {
                return false;
            }

            switch (kind)
            {
                case GameSaveKind.WithSolution:
                    return kindState.ShowSolution;
                case GameSaveKind.WithState:
                    return kindState.ShowState;
                default:
                    return kindState.ShowTask;
            }
        }

        private bool CanSelect(GameSaveKind kind)
        {
            switch (kind)
            {
                case GameSaveKind.WithSolution:
                    return currentGameOnly ? kindState.CanSelectSolutionCurrentGame : kindState.CanSelectSolution;
                case GameSaveKind.WithState:
                    return currentGameOnly ? kindState.CanSelectStateCurrentGame : kindState.CanSelectState;
                default:
                    return kindState.CanSelectTask;
            }
        }

        private static string MenuItemKey(UserGamesContextMenuItem item)
        {
            switch (item)
            {
                case UserGamesContextMenuItem.CreateFolder:
                    return "panel.create_folder";
                case UserGamesContextMenuItem.CreateListFromFolder:
                    return "panel.create_list";
                case UserGamesContextMenuItem.Rename:
                    return "panel.rename";
                default:
                    return "panel.delete";
            }
        }
    }
}
