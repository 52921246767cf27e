/*
 * Keeps the state and rules of a per-user game-file browser and carries out its file actions,
 * while a Unity script supplies the UI through public delegate fields (messages, tree refresh,
 * hide, confirm, QR overlay, and name and msg field access). Call Init once with the dispatcher,
 * then Open each time the panel shows: Open resets the selection, save kind and callbacks, and
 * later methods read that state. Each store action goes through GetStore, changes the string store
 * through StringStoreOps, persists it with PersistStore, updates CurrentParentPath and
 * SelectedFilePath, and asks the UI to refresh. Sharing, QR and clipboard paste can leave for a
 * network round trip on a dispatcher coroutine when a link needs shortening or resolving, and they
 * report back through the same callbacks. Loading hands a parsed Game or GameList to the callbacks
 * given to Open.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Util.Qr;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Non-Unity helper for <see cref="UserGamesScript"/>. Owns the tree
    /// browser state and the business rules ("can you load this?", "what
    /// does the name label say?"), leaving the Script responsible for
    /// Unity components, event wiring and the low-level platform IO.
    /// </summary>
    public sealed class UserGamesTreePresenter
    {
        // State, refreshed on each Open()
        public string CurrentParentPath { get; set; } = "RingCreator";
        /// <summary>
        /// Full store path of the selected file, or null when none is picked. Clicking a folder
        /// does not clear it, so a user can pick a file, then pick a folder, then Move.
        /// </summary>
        public string SelectedFilePath { get; set; }
        /// <summary>
        /// The save kind used by Save, Share and Load. EnsureValidSelectedSaveKind moves it to an
        /// allowed kind whenever the selection changes.
        /// </summary>
        public GameSaveKind SelectedSaveKind { get; set; }
        /// <summary>
        /// Passed as the third argument of the JSON provider, and it decides whether
        /// ApplyMsgToCurrentGame writes the msg to the single current game or to the working list.
        /// </summary>
        public bool SelectedCurrentGameOnly { get; set; }
        /// <summary>
        /// Replaced on every Open; a null options argument becomes a fresh SaveGameOptions, so
        /// later reads of defaultKind and canSelect need no null check on the object itself.
        /// </summary>
        public SaveGameOptions SaveGameOptions { get; private set; }
        /// <summary>
        /// Fallback base name for shares when the name field is blank; if it is empty too,
        /// GetShareBaseName uses a timestamp.
        /// </summary>
        public string DefaultShareBaseName { get; set; }

        // Injectable store access (used by tests).
        public StringStore StoreOverride { get; set; }

        /// <summary>Called when the presenter wants the UI to show a status line.</summary>
        public Action<string> ShowMessage;

        /// <summary>Called when the tree node list should be refreshed.</summary>
        public Action RequestTreeRefresh;

        /// <summary>Called when the panel should hide.</summary>
        public Action RequestHide;

        /// <summary>Called for any confirm-needed action (e.g. overwrite).</summary>
        public Action<string, Action> RequestConfirm;

        /// <summary>Called with a QR texture the UI should display.</summary>
        public Action<Texture2D, string> ShowQrOverlay;

        /// <summary>Called to read the current text field value (avoids Unity refs here).</summary>
        public Func<string> GetNameFieldValue;

        /// <summary>Called to set the name field text.</summary>
        public Action<string> SetNameFieldValue;

        /// <summary>Called to read the current msg field value.</summary>
        public Func<string> GetMsgFieldValue;

        /// <summary>Called to set the msg field text.</summary>
        public Action<string> SetMsgFieldValue;

        /// <summary>Dispatcher that owns coroutines, user settings and the playfield.</summary>
        private DispatcherScript disp;

        /// <summary>External JSON provider — used when opened from the playfield.</summary>
        private Func<GameSaveKind, string, bool, string> getJsonForSave;
        /// <summary>
        /// When set, CanSave returns its answer outright and ignores whether a JSON provider
        /// exists.
        /// </summary>
        private Func<bool> canSaveField;

        /// <summary>Callbacks used when opened from the playfield (Save).</summary>
        private Action<string> onSavedCallback;

        /// <summary>Called with no arguments when the panel is closed.</summary>
        private Action onClosedCallback;

        /// <summary>Callback to call when the user confirms Load.</summary>
        private Action<Game, string> onLoadedCallback;
        /// <summary>Callback to call when the user confirms Load of a multi-game list.</summary>
        private Action<GameList, string> onListLoadedCallback;

        /// <summary>Computed save-kind availability for the selected per-user file.</summary>
        private bool selectedFileHasSolution;
        /// <summary>
        /// Set together with selectedFileHasSolution, by RefreshSelectedFileSaveKindSupport from
        /// the stored file's raw text, or by the test hook. Both are false whenever no file is
        /// inspected.
        /// </summary>
        private bool selectedFileHasState;

        /// <summary>
        /// Cached playfield message so it stays visible after the panel hides (editable field).
        /// </summary>
        private string cachedPlayfieldMsg = "";

        /// <summary>
        /// Pure rule that needs no instance, so tests can check it directly: loading needs a
        /// non-empty path.
        /// </summary>
        public static bool CanLoadSelected(string selectedFilePath)
        {
            return !string.IsNullOrEmpty(selectedFilePath);
        }

        /// <summary>
        /// Pure rule: saving is possible exactly when a save provider is present.
        /// </summary>
        public static bool CanSaveWithProvider(bool hasSaveProvider)
        {
            return hasSaveProvider;
        }

        /// <summary>
        /// Same rule as saving, kept as its own entry point for Copy and Share.
        /// </summary>
        public static bool CanCopyOrShare(bool hasSaveProvider)
        {
            return hasSaveProvider;
        }

        // ------------------------------------------------------------------ init

        /// <summary>Canonical flow hook. Mirrors <see cref="UserGamesScript.Init"/>.</summary>
        public void Init(DispatcherScript dispatcher)
        {
            // Every store, coroutine and playfield lookup goes through this dispatcher. Until it
            // is set, GetStore returns null unless StoreOverride is set, and the current-game-only
            // list count is 0.
            this.disp = dispatcher;
        }

        // ------------------------------------------------------------------ open

        /// <summary>
        /// Called when the panel opens.
        /// <para>
        /// <paramref name="onLoaded"/> is called when the user picks a per-user file and confirms Load.
        /// <paramref name="jsonProvider"/> is used when saving (from the playfield or when no file is selected for load).
        /// <paramref name="options"/> configures the save kinds.
        /// <paramref name="defaultName"/> is a suggested name in the editable field.
        /// <paramref name="initialMsg"/> is shown in the Msg field.
        /// </para>
        /// </summary>
        public void Open(
            Action<Game, string> onLoaded,
            Func<GameSaveKind, string, bool, string> jsonProvider = null,
            SaveGameOptions options = null,
            string defaultName = null,
            string initialMsg = null,
            Action<string> onSaved = null,
            Action onClosed = null,
            Func<bool> canSaveCurrentField = null,
            Action<GameList, string> onListLoaded = null)
        {
            onLoadedCallback = onLoaded;
            onListLoadedCallback = onListLoaded;
            getJsonForSave = jsonProvider;
            canSaveField = canSaveCurrentField;
            // Must run before the next line, which reads defaultKind from these options.
            SaveGameOptions = options ?? new SaveGameOptions();
            // The default kind is taken as given here; it is only checked against file and
            // playfield support later, through EnsureValidSelectedSaveKind.
            SelectedSaveKind = SaveGameOptions.defaultKind;
            // Depends on the dispatcher's active list count, so Init must come first for the
            // default to reflect a running list.
            SelectedCurrentGameOnly = ResolveDefaultCurrentGameOnly();
            // No file is selected yet, so only the playfield can enable the Solution and State
            // kinds.
            selectedFileHasSolution = false;
            selectedFileHasState = false;
            onSavedCallback = onSaved;
            onClosedCallback = onClosed;

            // Clearing the selection disables Load and Move until the user clicks a file node.
            SelectedFilePath = null;
            // Each Open starts browsing at the protected root folder.
            CurrentParentPath = "RingCreator";
            DefaultShareBaseName = defaultName;
            // Cached so PeekPlayfieldMessage still has a message after the panel hides and the
            // live game has none.
            cachedPlayfieldMsg = initialMsg ?? "";

            // Makes sure the root folder exists before any save or import targets it.
            EnsureProtectedRoot();

            // Pre-fill name field.
            SetNameFieldValue?.Invoke(defaultName ?? DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            // Pre-fill msg field.
            SetMsgFieldValue?.Invoke(cachedPlayfieldMsg);
        }

        /// <summary>Fire the closed-callback once.</summary>
        public void FireClosedCallback()
        {
            // Returns at once when no callback is set, so calling this again after the first time
            // does nothing until Open installs a new one.
            if (onClosedCallback == null) return;
            Action saved = onClosedCallback;
            // Clears the field before invoking, so a callback that closes the panel again cannot
            // fire itself twice.
            onClosedCallback = null;
            saved();
        }

        /// <summary>Called by the script when a node is selected in the tree.</summary>
        public void OnTreeNodeSelected(NodeInfo node)
        {
            // A folder click only changes the browsing folder and leaves the selected file in
            // place; a file click also sets the parent folder, the name field and the kinds the
            // file supports.
            if (node == null) return;
            if (node.IsFolder)
            {
                CurrentParentPath = node.FullPath;
            }
            else
            {
                SelectedFilePath = node.FullPath;
                int slash = node.FullPath.LastIndexOf('/');
                // Derives the parent from the path, for example "A/B/c" gives "A/B". A path with
                // no slash, or with its only slash at index 0, gives the empty string.
                CurrentParentPath = slash > 0 ? node.FullPath.Substring(0, slash) : "";
                SetNameFieldValue?.Invoke(node.Name);
                // Must follow the SelectedFilePath assignment above, because the refresh reads the
                // file at that path.
                RefreshSelectedFileSaveKindSupport();
            }
            // Runs for folders too, so a kind that the new context does not allow falls back to
            // one that it does.
            EnsureValidSelectedSaveKind();
        }

        /// <summary>Used by tests; normally the platform store supplies this.</summary>
        public void SetSelectedFileSaveKindSupport(bool hasSolution, bool hasState)
        {
            // Sets the flags directly with no store read; the next OnTreeNodeSelected on a file
            // overwrites them.
            selectedFileHasSolution = hasSolution;
            selectedFileHasState = hasState;
        }

        private void RefreshSelectedFileSaveKindSupport()
        {
            // Both flags are reset first, so every early return below leaves the file treated as
            // task-only.
            selectedFileHasSolution = false;
            selectedFileHasState = false;

            if (string.IsNullOrEmpty(SelectedFilePath))
                return;

            StringStore store = GetStore();
            if (store == null)
                return;

            string raw = store.Load(SelectedFilePath);
            // If the raw text cannot be inspected, including when the path has no content, both
            // flags stay false rather than keeping the values the call wrote.
            if (!GameSaveKindSupport.TryInspectRaw(raw, out bool has_solution, out bool has_state))
            {
                has_solution = false;
                has_state = false;
            }

            selectedFileHasSolution = has_solution;
            selectedFileHasState = has_state;
        }

        /// <summary>Text for the folder label: current tree folder path (or / for root).</summary>
        public string GetFolderLabelText()
        {
            // An empty parent path is shown as "/" so the label never shows a blank path.
            return HexLocalization.Format("panel.folder_prefix", "path", string.IsNullOrEmpty(CurrentParentPath) ? "/" : CurrentParentPath);
        }

        /// <summary>Delete is enabled when a node is selected, or when we can delete the current folder.</summary>
        public bool CanDelete()
        {
            // Any non-null selection enables Delete, and it deletes the file, not the current
            // folder. DeletePath still rejects the protected root.
            if (SelectedFilePath != null)
                return true;
            // With no file selected, the current folder is the target, but the empty path and the
            // protected root cannot be deleted.
            return !string.IsNullOrEmpty(CurrentParentPath) && !StringStoreOps.IsProtectedRoot(CurrentParentPath);
        }

        /// <summary>Rename is enabled when a node is selected, or when we can rename the current folder.</summary>
        public bool CanRename()
        {
            // The selected file takes precedence, and the current folder is the target only when
            // no file is selected. OnRename chooses its target the same way.
            string targetPath = !string.IsNullOrEmpty(SelectedFilePath) ? SelectedFilePath : CurrentParentPath;
            return !string.IsNullOrEmpty(targetPath) && !StringStoreOps.IsProtectedRoot(targetPath);
        }

        /// <summary>Move is enabled when a file is selected and we have a target folder.</summary>
        public bool CanMove()
        {
            if (string.IsNullOrEmpty(SelectedFilePath) || string.IsNullOrEmpty(CurrentParentPath))
                return false;
            // The parent is found the same way as in OnTreeNodeSelected. Move is offered only when
            // the file's parent differs from the folder being browsed, for example file "A/x"
            // while browsing "B".
            int slash = SelectedFilePath.LastIndexOf('/');
            string currentParent = slash > 0 ? SelectedFilePath.Substring(0, slash) : "";
            return currentParent != CurrentParentPath;
        }

        /// <summary>Load is enabled only when a file is selected.</summary>
        public bool CanLoad()
        {
            return CanLoadSelected(SelectedFilePath);
        }

        /// <summary>Save / Copy / Share are enabled when we have a JSON provider.</summary>
        public bool CanSave()
        {
            // An explicit can-save callback from Open wins over the plain provider presence check.
            if (canSaveField != null)
                return canSaveField();
            return CanSaveWithProvider(getJsonForSave != null);
        }

        /// <summary>Copy / Share are enabled whenever Save is.</summary>
        public bool CanCopyOrShare()
        {
            return CanSave();
        }

        /// <summary>Auto-generated placeholder name shown in the editable name field.</summary>
        public static string DefaultGameName()
        {
            // Same timestamp format that Open and GetShareBaseName use for generated names.
            return DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }

        /// <summary>
        /// Returns a status string to show on the first Move click for a selected file (or null).
        /// </summary>
        public string GetMoveHintIfNeeded(string currentMessage)
        {
            // A hint is given only when the status line is empty and a file is selected, so a
            // second Move click, with the hint still showing, returns null.
            if (string.IsNullOrEmpty(currentMessage))
            {
                if (string.IsNullOrEmpty(SelectedFilePath))
                    return null;
                return HexLocalization.Format("panel.selected_move_hint", "path", SelectedFilePath);
            }
            return null;
        }

        // ------------------------------------------------------------------ new folder

        /// <summary>
        /// Create a folder at the current parent path.
        /// Name is read from the name field.
        /// </summary>
        public void OnNewFolder()
        {
            // Reads the name field at call time; a null delegate passes null, which CreateFolderAt
            // reports as a missing name.
            CreateFolderAt(CurrentParentPath, GetNameFieldValue?.Invoke());
        }

        public void CreateFolderAt(string parentPath, string name)
        {
            // An empty parent means the root, so folders are never created at the store's top
            // level.
            string effectiveParent = string.IsNullOrEmpty(parentPath) ? "RingCreator" : parentPath;
            // Null becomes empty before trimming, so whitespace-only names and null are both
            // rejected by the next check.
            string trimmed = (name ?? "").Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.type_folder_name"));
                return;
            }
            // A slash would create a nested path through one name, so names stay single segments.
            if (trimmed.Contains('/'))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.folder_no_slash"));
                return;
            }

            string path = StringStoreOps.CombinePath(effectiveParent, trimmed);
            StringStore store = GetStore();
            if (store == null) return;

            // Refuses to overwrite any existing node, file or folder, at the target path.
            if (StringStoreOps.Exists(store, path))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.node_exists", "path", path));
                return;
            }

            try
            {
                // Exceptions from the store are turned into a status message, and nothing is
                // persisted on that path.
                StringStoreOps.CreateFolder(store, path);
            }
            catch (Exception error)
            {
                ShowMessage?.Invoke(error.Message);
                return;
            }

            // Persists only after a successful create, then moves into the new folder so a
            // follow-up Save lands inside it.
            PersistStore();
            CurrentParentPath = path;
            ShowMessage?.Invoke(HexLocalization.Format("msg.created_folder", "path", path));
            RequestTreeRefresh?.Invoke();
        }

        // ------------------------------------------------------------------ delete

        /// <summary>Delete the selected file, or the selected folder.</summary>
        public void OnDelete()
        {
            // Deletes the selected file if there is one, otherwise the current folder.
            DeletePath(SelectedFilePath ?? CurrentParentPath);
        }

        public void DeletePath(string pathToDelete)
        {
            if (string.IsNullOrEmpty(pathToDelete))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_selected"));
                return;
            }
            // The protected root can never be deleted, whatever the caller passes.
            if (StringStoreOps.IsProtectedRoot(pathToDelete))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.protected_folder_no_delete", "folder", "RingCreator"));
                return;
            }

            StringStore store = GetStore();
            if (store == null) return;

            // A false result means the store did not remove the path, and the selection is left
            // unchanged.
            bool deleted = StringStoreOps.Delete(store, pathToDelete);
            if (!deleted)
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.could_not_delete", "path", pathToDelete));
                return;
            }

            PersistStore();
            int slash = pathToDelete.LastIndexOf('/');
            // After deletion, browsing moves to the removed node's parent, for example "A/b" gives
            // "A". Unlike OnTreeNodeSelected, a path with no usable slash falls back to the root
            // folder instead of the empty string.
            CurrentParentPath = slash > 0 ? pathToDelete.Substring(0, slash) : "RingCreator";
            // The deleted file may have been the selection, so the selection is always cleared.
            SelectedFilePath = null;
            ShowMessage?.Invoke(HexLocalization.Format("msg.deleted", "path", pathToDelete));
            RequestTreeRefresh?.Invoke();
        }

        // ------------------------------------------------------------------ rename

        /// <summary>Rename the selected file or current folder. Name is read from the name field.</summary>
        public void OnRename()
        {
            // Same target rule as CanRename.
            string targetPath = !string.IsNullOrEmpty(SelectedFilePath) ? SelectedFilePath : CurrentParentPath;
            RenamePath(targetPath, GetNameFieldValue?.Invoke());
        }

        public void RenamePath(string targetPath, string newName)
        {
            // The name is checked before the target, so a blank name is reported even when nothing
            // is selected.
            string trimmed = (newName ?? "").Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.type_new_name"));
                return;
            }
            if (trimmed.Contains('/'))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.names_no_slash"));
                return;
            }
            if (string.IsNullOrEmpty(targetPath))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_selected_rename"));
                return;
            }
            // Renaming the protected root would take away the folder that saves and imports fall
            // back to.
            if (StringStoreOps.IsProtectedRoot(targetPath))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.protected_folder_no_rename", "folder", "RingCreator"));
                return;
            }

            StringStore store = GetStore();
            if (store == null) return;

            // The store renames in place under the same parent; the new name is a single segment,
            // never a path.
            bool renamed = StringStoreOps.Rename(store, targetPath, trimmed);
            if (!renamed)
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.could_not_rename", "oldPath", targetPath, "newName", trimmed));
                return;
            }

            PersistStore();
            int slash = targetPath.LastIndexOf('/');
            // Rebuilds where the renamed node now lives, for example "A/old" renamed to "new"
            // gives "A/new".
            string parent = slash > 0 ? targetPath.Substring(0, slash) : "";
            string newPath = StringStoreOps.CombinePath(parent, trimmed);
            // The store is asked again after the rename, because the target may have been a file
            // or a folder and the two cases update the selection differently.
            if (StringStoreOps.IsFile(store, newPath))
            {
                SelectedFilePath = newPath;
                CurrentParentPath = parent;
            }
            else
            {
                // A folder was renamed; select the new folder itself
                SelectedFilePath = null;
                CurrentParentPath = newPath;
            }

            ShowMessage?.Invoke(HexLocalization.Format("msg.renamed_to", "path", newPath));
            RequestTreeRefresh?.Invoke();
        }

        // ------------------------------------------------------------------ move

        /// <summary>Move the selected file to the current parent folder.</summary>
        public void OnMoveHere()
        {
            // Only a selected file is moved from the button; folders can be moved only by calling
            // MovePathToFolder directly.
            if (string.IsNullOrEmpty(SelectedFilePath))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.select_file_move"));
                return;
            }

            // An empty browsing path means the root folder, matching how saves and folder creation
            // treat it.
            string destFolder = string.IsNullOrEmpty(CurrentParentPath) ? "RingCreator" : CurrentParentPath;
            MovePathToFolder(SelectedFilePath, destFolder);
        }

        /// <summary>Move the given path (file or folder) into the given destination folder.</summary>
        public void MovePathToFolder(string sourcePath, string destFolder)
        {
            // Both paths are required; the same select-a-file message covers a missing
            // destination.
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(destFolder))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.select_file_move"));
                return;
            }
            // Reuses the rename-protection message, because moving the root would also change its
            // path.
            if (StringStoreOps.IsProtectedRoot(sourcePath))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.protected_folder_no_rename", "folder", "RingCreator"));
                return;
            }

            StringStore store = GetStore();
            if (store == null) return;

            // Whether the source is a folder is read before the move, since afterwards the old
            // path no longer exists.
            bool isFolder = StringStoreOps.IsFolder(store, sourcePath);
            // The planner decides whether this source and destination pair is allowed; a rejected
            // move changes nothing.
            if (!UserGamesTransferPlanner.IsValidStorageMove(sourcePath, destFolder, isFolder))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.could_not_move", "source", sourcePath, "dest", destFolder));
                return;
            }

            int slash = sourcePath.LastIndexOf('/');
            string oldParent = slash > 0 ? sourcePath.Substring(0, slash) : "";
            // A move into the folder the source is already in is refused with its own message
            // rather than running as a no-op.
            if (oldParent == destFolder)
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.file_already_in_folder"));
                return;
            }

            bool moved = StringStoreOps.Move(store, sourcePath, destFolder);
            if (!moved)
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.could_not_move", "source", sourcePath, "dest", destFolder));
                return;
            }

            PersistStore();
            // The name keeps its last segment, for example "A/x" moved into "B" becomes "B/x". The
            // >= 0 test keeps a name that starts with a slash whole only when no slash is present.
            string fileName = slash >= 0 ? sourcePath.Substring(slash + 1) : sourcePath;
            string newPath = StringStoreOps.CombinePath(destFolder, fileName);

            // A moved folder becomes the browsing folder. A moved file becomes the selection while
            // browsing stays where it was, which for OnMoveHere is already the destination.
            if (isFolder)
            {
                // A folder moved; select the new folder itself
                SelectedFilePath = null;
                CurrentParentPath = newPath;
            }
            else
            {
                SelectedFilePath = newPath;
            }

            ShowMessage?.Invoke(HexLocalization.Format("msg.moved_to", "path", newPath));
            RequestTreeRefresh?.Invoke();
        }

        // ------------------------------------------------------------------ load / save / cancel

        public void OnLoad()
        {
            DoLoad();
        }

        public void OnSave()
        {
            DoSave();
        }

        public void OnCancel()
        {
            // Only asks the UI to hide; the closed callback is fired separately through
            // FireClosedCallback.
            RequestHide?.Invoke();
        }

        // ------------------------------------------------------------------ share / qr

        /// <summary>Called by the Share button — shows the URL + copies to clipboard.</summary>
        public void OnShare()
        {
            // Uses the msg field and the current kind and toggle, so the share matches what the
            // panel shows.
            ShareFieldContent(GetMsgFieldValue?.Invoke(), SelectedSaveKind, SelectedCurrentGameOnly);
        }

        /// <summary>Build the selected save kind from the current playfield and show the URL + copy to clipboard.</summary>
        public void ShareFieldContent(string msg, GameSaveKind kind, bool currentGameOnly = false)
        {
            // Both a provider and CanSave are required, so a can-save callback that returns true
            // cannot enable sharing without a provider.
            if (getJsonForSave == null || !CanSave())
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_share_no_serializer"));
                return;
            }
            // Stored before building the payload, because GetJsonForKind reads
            // SelectedCurrentGameOnly and the empty-payload message reads SelectedSaveKind.
            SelectedSaveKind = kind;
            SelectedCurrentGameOnly = currentGameOnly;

            // Building the payload also writes the clamped msg into the live game or list as a
            // side effect.
            string payload = GetJsonForKind(kind, msg);
            if (string.IsNullOrEmpty(payload))
            {
                ShowSaveKindEmptyMessage();
                return;
            }
            SharePayload(payload, GetShareBaseName());
        }

        /// <summary>Load a stored game file and share its URL + clipboard copy with the chosen metadata.</summary>
        public void ShareStoredGame(string filePath, string msg, GameSaveKind kind)
        {
            // Reads the stored record as a list first, then as a single game, and serializes it
            // with the chosen kind and msg.
            string payload = BuildStoredSharePayload(filePath, kind, msg);
            if (string.IsNullOrEmpty(payload))
            {
                ShowSaveKindEmptyMessage();
                return;
            }

            // The share is named after the stored file's last path segment, and the field-based
            // name is used only when that segment is empty.
            string baseName = NodeName(filePath);
            if (string.IsNullOrEmpty(baseName))
                baseName = GetShareBaseName();
            SharePayload(payload, baseName);
        }

        /// <summary>
        /// Load a stored file, apply metadata, build a share URL and show it as a QR code.
        /// </summary>
        public void GenerateQrFromStoredFile(string filePath, string msg, GameSaveKind kind)
        {
            string url = null;
            // Lists are tried first. A list keeps its stored msg unless a non-empty msg is given,
            // while a single game always takes the clamped msg, even an empty one.
            if (TryLoadStoredList(filePath, out GameList list, out _))
            {
                list.ApplyLoadSaveKind(kind);
                if (!string.IsNullOrEmpty(msg))
                    list.msg = GameMessage.Clamp(msg);
                url = QrShareUrlBuilder.BuildFromList(list);
            }
            else if (TryLoadStoredGame(filePath, out Game game, out _))
            {
                game.ApplyLoadSaveKind(kind);
                string clamped = GameMessage.Clamp(msg);
                game.msg = clamped;
                // Board state goes into the link only for the WithState kind; other kinds pass
                // null.
                int[][] state = kind == GameSaveKind.WithState ? game.st : null;
                url = QrShareUrlBuilder.BuildFromGame(game, kind, state, clamped);
            }
            if (string.IsNullOrEmpty(url))
            {
                // Set so the empty message names the kind that produced nothing.
                SelectedSaveKind = kind;
                ShowSaveKindEmptyMessage();
                return;
            }
            BeginQrFromPayload(url);
        }

        /// <summary>
        /// Called by the Qr button — builds a payload from the current playfield + its own msg field,
        /// turns it into a share URL, encodes it as a QR code, copies it to the clipboard, and shows it
        /// as an overlay.
        /// </summary>
        public void GenerateQrFromField(string msg, GameSaveKind kind, bool currentGameOnly = false)
        {
            if (getJsonForSave == null || !CanSave())
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_share_no_serializer"));
                return;
            }
            SelectedSaveKind = kind;
            SelectedCurrentGameOnly = currentGameOnly;

            // The provider's output may be raw JSON or a ready link; the next step turns either
            // into a URL.
            string url = GetJsonForKind(kind, msg);
            if (string.IsNullOrEmpty(url))
            {
                ShowSaveKindEmptyMessage();
                return;
            }
            // A second empty check follows because the conversion can itself yield nothing.
            url = ForceBase64UrlPayload(url, kind);
            if (string.IsNullOrEmpty(url))
            {
                ShowSaveKindEmptyMessage();
                return;
            }
            BeginQrFromPayload(url);
        }

        /// <summary>
        /// Produce a URL-based share payload; accepts either the raw JSON or an already-built ArcoRing link.
        /// </summary>
        private string ForceBase64UrlPayload(string payload, GameSaveKind kind = GameSaveKind.TaskOnly)
        {
            if (string.IsNullOrEmpty(payload))
                return payload;

            string trimmed = payload.Trim();
            if (trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return trimmed;
            }

            // List JSON is detected before single games, so a list payload is never misread as one
            // game.
            if (GameList.LooksLikeListJson(trimmed) && GameList.TryParse(trimmed, out GameList list, out _))
            {
                list.ApplyLoadSaveKind(kind);
                return QrShareUrlBuilder.BuildFromList(list);
            }

            // Accepts either the older game JSON or the payload form, then applies the kind so the
            // URL carries only the allowed parts.
            if (GamePayload.TryParseGameFromLegacyOrPayload(trimmed, out Game game, out _))
            {
                game.ApplyLoadSaveKind(kind);
                int[][] state = kind == GameSaveKind.WithState ? game.st : null;
                return QrShareUrlBuilder.BuildFromGame(game, kind, state, game != null ? game.msg : null);
            }

            // Anything that parsed as neither is passed on to become a playable URL, or an empty
            // result.
            return QrShareUrlBuilder.EnsurePlayableUrl(trimmed);
        }

        private void BeginQrFromPayload(string payload)
        {
            // Normalizes the input to a playable URL; an empty result stops with the
            // nothing-to-share message.
            string url = QrShareUrlBuilder.EnsurePlayableUrl(payload);
            if (string.IsNullOrEmpty(url))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_share_empty"));
                return;
            }

            // A URL that already carries a short id is encoded as it is.
            if (!string.IsNullOrEmpty(GameShareCodec.ExtractShortParam(url)))
            {
                ShowQrFromUrl(url);
                return;
            }

            // The query target is read from the normalized URL; a target starting with "g=" or
            // "gl=" is sent to the shortener first, and the QR then encodes the short link.
            string target = GameShareCodec.ExtractQueryTarget(QrShareUrlBuilder.EnsurePlayableUrl(url));
            bool targetLooksNotScannable = !string.IsNullOrEmpty(target)
                && (target.StartsWith("g=", StringComparison.Ordinal) || target.StartsWith("gl=", StringComparison.Ordinal));
            if (targetLooksNotScannable)
            {
                // Shortening needs the dispatcher to run a coroutine, so without one the QR is not
                // shown.
                if (disp == null)
                {
                    ShowMessage?.Invoke(HexLocalization.Get("msg.qr_shorten_failed"));
                    return;
                }

                disp.StartCoroutine(QrShortenedUrlRoutine(target));
                return;
            }

            ShowQrFromUrl(url);
        }

        private System.Collections.IEnumerator QrShortenedUrlRoutine(string target)
        {
            ApiResult result = null;
            UrlShortsApi.CreateResult created = null;
            // The coroutine waits on the nested request; the callback copies its results into
            // locals that are checked only after the wait ends.
            yield return UrlShortsApi.Create(target, (res, parsed) =>
            {
                result = res;
                created = parsed;
            });

            // Any missing piece counts as failure: no result, no success, no parsed body, or an
            // empty short id.
            if (result == null || !result.Success || created == null || string.IsNullOrEmpty(created.short_id))
            {
                // The server's error detail is preferred, with a generic localized message as
                // fallback.
                string msg = result != null && !string.IsNullOrEmpty(result.ErrorDetail)
                    ? result.ErrorDetail
                    : HexLocalization.Get("msg.unknown_error");
                Debug.LogWarning("QR url-short create failed: " + msg);
                ShowMessage?.Invoke(HexLocalization.Format("msg.qr_shorten_failed_detail", "detail", msg));
                // On failure no QR is shown at all, unlike the share flow, which falls back to the
                // long link.
                yield break;
            }

            // Only the short id goes into the encoded URL, which keeps the QR small.
            string shortUrl = GameShareCodec.BuildShortShareUrl(created.short_id);
            ShowQrFromUrl(shortUrl);
        }

        /// <summary>
        /// Encode <paramref name="url"/> as QR and show it (and copy the captioned QR image to the clipboard).
        /// </summary>
        private void ShowQrFromUrl(string url)
        {
            // Encoding failure shows the encoder's own error if it gave one, otherwise the
            // too-large message.
            if (!QrCodeEncoder.TryEncode(url, out QrMatrix matrix, out string encodeError, QrErrorCorrectionLevel.M, 4))
            {
                ShowMessage?.Invoke(string.IsNullOrEmpty(encodeError)
                    ? HexLocalization.Get("msg.qr_too_large")
                    : encodeError);
                return;
            }

            // A separate captioned image is made only for the clipboard and destroyed right after
            // its PNG bytes are taken.
            Texture2D captionTexture = QrCaptionImageBuilder.Create(matrix, url, QrCaptionImageBuilder.DefaultPixelsPerModule);
            byte[] png = captionTexture.EncodeToPNG();
            bool copied = PlatformGameIO.CopyImageToClipboard(png);
            UnityEngine.Object.Destroy(captionTexture);

            // The overlay texture passes to the ShowQrOverlay handler; with no handler it is
            // destroyed at once so the texture is not left behind.
            Texture2D texture = QrCodeTextureFactory.Create(matrix, 12);
            if (ShowQrOverlay != null)
            {
                ShowQrOverlay(texture, url);
            }
            else
            {
                UnityEngine.Object.Destroy(texture);
            }

            // The status line reports the clipboard copy, not the overlay.
            ShowMessage?.Invoke(copied
                ? HexLocalization.Get("msg.qr_copied_clipboard")
                : HexLocalization.Get("msg.could_not_copy_qr_clipboard"));
        }

        // ------------------------------------------------------------------ paste / import

        public void OnPasteFromClipboard()
        {
            try
            {
                string text;
                // A failed read shows the platform's reason when there is one, otherwise the
                // denied message.
                if (!PlatformGameIO.TryReadClipboard(out text, out string clipboardError))
                {
                    ShowMessage?.Invoke(string.IsNullOrEmpty(clipboardError)
                        ? HexLocalization.Get("msg.clipboard_denied")
                        : clipboardError);
                    return;
                }
                // The text may be a link to resolve first; HandlePastedGameJson decides that.
                HandlePastedGameJson(text);
            }
            catch (Exception error)
            {
                // Any exception from the read or the handling is logged and shown as a generic
                // clipboard error.
                Debug.LogWarning("OnPasteFromClipboard failed: " + error.Message);
                ShowMessage?.Invoke(HexLocalization.Get("msg.could_not_read_clipboard"));
            }
        }

        public void HandlePastedGameJson(string text)
        {
            // When the text holds a short or list id, resolution runs later on a coroutine and
            // calls the resolved handler then; otherwise the text is parsed now.
            if (TryBeginResolveShareClipboard(text, HandlePastedGameJsonResolved))
                return;
            HandlePastedGameJsonResolved(text);
        }

        private void HandlePastedGameJsonResolved(string text)
        {
            try
            {
                // A record parses as either a list or a single game; a non-empty error from the
                // parser is shown as it is.
                if (!GameRecordIo.TryDeserializeRecord(text, out Game game, out GameList list, out string error))
                {
                    ShowMessage?.Invoke(string.IsNullOrEmpty(error)
                        ? HexLocalization.Get("msg.no_valid_game_clipboard")
                        : error);
                    return;
                }

                // Pasted records come from no stored file, so the callbacks below receive a null
                // path.
                RequestTreeRefresh?.Invoke();
                if (list != null)
                    onListLoadedCallback?.Invoke(list, null);
                else
                    onLoadedCallback?.Invoke(game, null);
                ShowMessage?.Invoke(HexLocalization.Get("msg.pasted_successfully"));
            }
            catch (Exception error)
            {
                Debug.LogWarning("HandlePastedGameJson failed: " + error.Message);
                ShowMessage?.Invoke(HexLocalization.Get("msg.no_valid_game_clipboard"));
            }
        }

        /// <summary>
        /// Same two-step flow as HandlePastedGameJson, except that the resolved text is written to
        /// a folder instead of loaded.
        /// </summary>
        public void PasteClipboardToFolder(string folderPath, string name, string clipboardText)
        {
            if (TryBeginResolveShareClipboard(clipboardText, resolved => PasteClipboardToFolderResolved(folderPath, name, resolved)))
                return;
            PasteClipboardToFolderResolved(folderPath, name, clipboardText);
        }

        private void PasteClipboardToFolderResolved(string folderPath, string name, string clipboardText)
        {
            if (!GameRecordIo.TryDeserializeRecord(clipboardText, out Game game, out GameList list, out string error))
            {
                ShowMessage?.Invoke(string.IsNullOrEmpty(error)
                    ? HexLocalization.Get("msg.no_valid_game_clipboard")
                    : error);
                return;
            }
            if (list != null)
            {
                // A list is written as its own JSON; the kind and share format are not applied.
                WriteJsonToFolder(folderPath, name, () => list.ToJson());
                return;
            }
            // A single game is saved with the kind its content best supports, its own state and
            // msg, and the user's share format.
            GameSaveKind kind = GameSaveKindSupport.InferPreferredKind(game);
            string json = GameRecordIo.Serialize(
                game,
                kind,
                game.st,
                game.msg,
                GetShareFormat());
            // The JSON is built once here, so the factory returns a fixed string.
            WriteJsonToFolder(folderPath, name, () => json);
        }

        /// <summary>
        /// When clipboard text is a share link with a short id or a game list id, resolve it over
        /// the network and pass the full ArcoRing play URL or the list JSON to <paramref name="onResolved"/>.
        /// </summary>
        private bool TryBeginResolveShareClipboard(string text, Action<string> onResolved)
        {
            // Returns false when the caller should parse the text itself; true means the text is
            // handled, either by a started coroutine or by an error already shown.
            if (string.IsNullOrWhiteSpace(text) || onResolved == null)
                return false;

            string shortId = GameShareCodec.ExtractShortParam(text);
            // A list id is looked for only when no short id is present, so a short id takes
            // precedence.
            string glId = string.IsNullOrEmpty(shortId) ? GameShareCodec.ExtractGameListIdParam(text) : null;
            if (string.IsNullOrEmpty(shortId) && string.IsNullOrEmpty(glId))
                return false;

            // A link that needs resolving but has no dispatcher is reported and still counts as
            // handled, so the raw link is never parsed as a game.
            if (disp == null)
            {
                ShowMessage?.Invoke(HexLocalization.Get("clipboard.no_arcohex"));
                return true;
            }

            disp.StartCoroutine(ResolveShareClipboardRoutine(shortId, glId, onResolved));
            return true;
        }

        private System.Collections.IEnumerator ResolveShareClipboardRoutine(string shortId, string glId, Action<string> onResolved)
        {
            if (!string.IsNullOrEmpty(shortId))
            {
                ApiResult result = null;
                UrlShortsApi.FetchResult fetched = null;
                yield return UrlShortsApi.Get(shortId, (res, parsed) =>
                {
                    result = res;
                    fetched = parsed;
                });

                // Every failure on the short-id path shows the same clipboard message and stops.
                if (result == null || !result.Success || fetched == null || string.IsNullOrEmpty(fetched.target))
                {
                    ShowMessage?.Invoke(HexLocalization.Get("clipboard.no_arcohex"));
                    yield break;
                }

                string target = fetched.target.Trim();
                // A leading "?" is removed so the prefix checks below see the parameter name
                // first.
                if (target.StartsWith("?", StringComparison.Ordinal))
                    target = target.Substring(1);

                if (target.StartsWith("g=", StringComparison.Ordinal))
                {
                    // A game target becomes a full play link and is parsed by the caller like any
                    // pasted link.
                    onResolved("https://games.example/arcoring/play/current?" + target);
                    yield break;
                }

                if (target.StartsWith("gl=", StringComparison.Ordinal))
                {
                    // Skips "gl" and the "=" (three characters) and unescapes the rest, for
                    // example "gl=abc%20x" gives "abc x". The list fetch below then runs with this
                    // id.
                    glId = Uri.UnescapeDataString(target.Substring("gl".Length + 1));
                }
                else
                {
                    ShowMessage?.Invoke(HexLocalization.Get("clipboard.no_arcohex"));
                    yield break;
                }
            }

            // Reached both for a direct list link and after a short link that resolved to a list.
            if (string.IsNullOrEmpty(glId))
            {
                ShowMessage?.Invoke(HexLocalization.Get("clipboard.no_arcohex"));
                yield break;
            }

            ApiResult listResult = null;
            GameListApi.FetchResult listFetched = null;
            yield return GameListApi.Get(glId, (res, parsed) =>
            {
                listResult = res;
                listFetched = parsed;
            });

            // A missing list in the response is a failure even when the request succeeded.
            if (listResult == null || !listResult.Success || listFetched?.list == null)
            {
                ShowMessage?.Invoke(HexLocalization.Get("clipboard.no_arcohex"));
                yield break;
            }

            // The caller receives list JSON, which its record parser reads as a GameList.
            onResolved(listFetched.list.ToJson());
        }

        public void OnImportLatest()
        {
            try
            {
                StringStore store = GetStore();
                if (store == null) return;
                // The import folder must exist before files are imported into it.
                EnsureImportFolder();

                string importFolder = StringStoreOps.GetImportFolderPath();
                // Returns the new store path of the newest share-folder file, or empty when there
                // was none.
                string importedPath = GamePayloadFile.ImportLatestFromShareFolder(store, importFolder, null);
                if (string.IsNullOrEmpty(importedPath))
                {
                    ShowMessage?.Invoke(HexLocalization.Format("msg.no_files_in", "path", GamePayloadFile.GetShareFolderPath(null)));
                    return;
                }

                // Persists only after a successful import, then selects the imported file inside
                // the import folder.
                PersistStore();
                CurrentParentPath = importFolder;
                SelectedFilePath = importedPath;
                ShowMessage?.Invoke(HexLocalization.Format("msg.imported", "path", importedPath));
                RequestTreeRefresh?.Invoke();
            }
            catch (Exception error)
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.import_failed", "detail", error.Message));
            }
        }

        public void OnImportAll()
        {
            try
            {
                StringStore store = GetStore();
                if (store == null) return;
                EnsureImportFolder();

                string importFolder = StringStoreOps.GetImportFolderPath();
                string[] importedPaths;
                // Returns how many files were imported; the paths are also returned but are not
                // used for the selection.
                int count = GamePayloadFile.ImportAllFromShareFolder(store, importFolder, out importedPaths, null);
                if (count == 0)
                {
                    ShowMessage?.Invoke(HexLocalization.Format("msg.no_files_in", "path", GamePayloadFile.GetShareFolderPath(null)));
                    return;
                }

                PersistStore();
                CurrentParentPath = importFolder;
                // Several files were imported, so no single file is selected and browsing moves to
                // the import folder.
                SelectedFilePath = null;
                ShowMessage?.Invoke(HexLocalization.Format("msg.imported_count", "count", count, "path", importFolder));
                RequestTreeRefresh?.Invoke();
            }
            catch (Exception error)
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.import_failed", "detail", error.Message));
            }
        }

        // ------------------------------------------------------------------ save kind helpers

        public void SelectSaveKind(GameSaveKind kind)
        {
            // A request for a kind that is not currently allowed is ignored and keeps the previous
            // kind.
            SaveKindUiState state = BuildSaveKindUiState();
            if (!IsKindSelectable(kind, state))
                return;
            SelectedSaveKind = kind;
        }

        /// <summary>
        /// Ensure the selected kind is allowed by the current per-user file and playfield state.
        /// </summary>
        public void EnsureValidSelectedSaveKind()
        {
            SaveKindUiState state = BuildSaveKindUiState();
            if (IsKindSelectable(SelectedSaveKind, state))
                return;

            // Fallback order is State, then Solution, then TaskOnly, so the richest allowed kind
            // wins. TaskOnly is always allowed, which ends the chain.
            if (IsKindSelectable(GameSaveKind.WithState, state))
                SelectedSaveKind = GameSaveKind.WithState;
            else if (IsKindSelectable(GameSaveKind.WithSolution, state))
                SelectedSaveKind = GameSaveKind.WithSolution;
            else
                SelectedSaveKind = GameSaveKind.TaskOnly;
        }

        /// <summary>Returns UI enablement for the per-user game file panel.</summary>
        public SaveKindUiState GetSaveKindUiState()
        {
            // Corrects the selected kind first, so the state returned and the selection agree.
            EnsureValidSelectedSaveKind();
            return BuildSaveKindUiState();
        }

        private SaveKindUiState BuildSaveKindUiState()
        {
            // A kind is enabled if the selected stored file has it or the playfield can produce
            // it.
            return new SaveKindUiState
            {
                Visible = true,
                ShowTask = true,
                ShowSolution = true,
                ShowState = true,
                CanSelectTask = true,
                CanSelectSolution = selectedFileHasSolution || CanSelectOnPlayfield(GameSaveKind.WithSolution),
                CanSelectState = selectedFileHasState || CanSelectOnPlayfield(GameSaveKind.WithState),
                ShowCurrentGameOnly = ResolveShowCurrentGameOnly(),
                DefaultCurrentGameOnly = ResolveDefaultCurrentGameOnly()
            };
        }

        private bool ResolveShowCurrentGameOnly()
        {
            return GameSaveKindSupport.ShouldOfferCurrentGameOnly(ResolveActiveListCountForCurrentGameOnly());
        }

        private bool ResolveDefaultCurrentGameOnly()
        {
            return GameSaveKindSupport.ShouldDefaultCurrentGameOnly(ResolveActiveListCountForCurrentGameOnly());
        }

        private int ResolveActiveListCountForCurrentGameOnly()
        {
            // Without a dispatcher there is no list, and a count of 0 is used.
            if (disp == null)
                return 0;

            var session = disp.GameListSessionSCR;
            // An active list session's total is used first; otherwise a working list is counted
            // only in Hexcreator mode.
            if (session != null && session.IsActive)
                return session.GamesTotal;

            if (disp.GameMode == GameModeType.Hexcreator && disp.GameListWorking != null)
                return disp.GameListWorking.Count;

            return 0;
        }

        private bool CanSelectOnPlayfield(GameSaveKind kind)
        {
            // An options predicate, when given, decides alone.
            if (SaveGameOptions?.canSelect != null)
                return SaveGameOptions.canSelect(kind);
            // With no provider nothing beyond the task can be produced from the playfield.
            if (getJsonForSave == null)
                return false;

            // The serializer decides if the playfield has enough state to build this kind.
            return true;
        }

        private bool CanSelectCurrentGameOnPlayfield(GameSaveKind kind)
        {
            // A separate predicate for the current-game-only case, falling back to the general
            // rule.
            if (SaveGameOptions?.canSelectCurrentGame != null)
                return SaveGameOptions.canSelectCurrentGame(kind);
            return CanSelectOnPlayfield(kind);
        }

        private static bool IsKindSelectable(GameSaveKind kind, SaveKindUiState state)
        {
            // Any kind other than Solution or State, including unknown values, is treated like
            // TaskOnly.
            switch (kind)
            {
                case GameSaveKind.WithSolution:
                    return state.CanSelectSolution;
                case GameSaveKind.WithState:
                    return state.CanSelectState;
                case GameSaveKind.TaskOnly:
                default:
                    return state.CanSelectTask;
            }
        }

        /// <summary>Returns UI enablement for playfield Save / Copy / Share / Qr.</summary>
        public SaveKindUiState GetSaveKindUiStateForPlayfield()
        {
            // Computed once and reused, so the default can be true only when the toggle is shown.
            bool show_current_game_toggle = ResolveShowCurrentGameOnly();
            return new SaveKindUiState
            {
                Visible = true,
                ShowTask = true,
                ShowSolution = true,
                ShowState = true,
                CanSelectTask = true,
                CanSelectSolution = CanSelectOnPlayfield(GameSaveKind.WithSolution),
                CanSelectState = CanSelectOnPlayfield(GameSaveKind.WithState),
                CanSelectSolutionCurrentGame = CanSelectCurrentGameOnPlayfield(GameSaveKind.WithSolution),
                CanSelectStateCurrentGame = CanSelectCurrentGameOnPlayfield(GameSaveKind.WithState),
                ShowCurrentGameOnly = show_current_game_toggle,
                DefaultCurrentGameOnly = show_current_game_toggle && ResolveDefaultCurrentGameOnly()
            };
        }

        /// <summary>Returns UI enablement for left-clicking or right-clicking a user file node.</summary>
        public SaveKindUiState GetSaveKindUiStateForStoredFile(string filePath)
        {
            // Reads the file only to build enablement and does not touch the selection fields or
            // the selected kind.
            bool has_solution = false;
            bool has_state = false;
            if (!string.IsNullOrEmpty(filePath))
            {
                StringStore store = GetStore();
                string raw = store?.Load(filePath);
                // A missing store passes null raw text here, which, like unreadable text, leaves
                // both kinds disabled.
                if (!GameSaveKindSupport.TryInspectRaw(raw, out has_solution, out has_state))
                {
                    has_solution = false;
                    has_state = false;
                }
            }

            return new SaveKindUiState
            {
                Visible = true,
                ShowTask = true,
                ShowSolution = true,
                ShowState = true,
                CanSelectTask = true,
                CanSelectSolution = has_solution,
                CanSelectState = has_state,
                ShowCurrentGameOnly = false
            };
        }

        /// <summary>
        /// The live game's msg is preferred; the cache from Open covers the time after the game is
        /// gone or has no msg.
        /// </summary>
        public string PeekPlayfieldMessage()
        {
            string liveMessage = disp?.GameControllerSCR?.MyGameLogic?.CurrentGame?.msg;
            if (!string.IsNullOrEmpty(liveMessage))
                return liveMessage;
            return cachedPlayfieldMsg ?? "";
        }

        /// <summary>
        /// Latest working list message, including single-game buffer sync.
        /// </summary>
        public string PeekPlayfieldListMessage()
        {
            // An active session supplies its display message. In Hexcreator mode the working
            // buffer is created and started if needed, so this read can change dispatcher state.
            var session = disp?.GameListSessionSCR;
            if (session != null && session.IsActive)
                return session.ListMessageForDisplay() ?? "";
            if (disp != null && disp.GameMode == GameModeType.Hexcreator)
            {
                if (disp.GameListWorking == null)
                    disp.GameListWorking = new GameListWorkingBuffer();
                disp.GameListWorking.EnsureStarted();
                return disp.GameListWorking.List?.msg ?? "";
            }
            return "";
        }

        /// <summary>
        /// Lists are tried first; any load failure gives an empty string rather than null.
        /// </summary>
        public string PeekStoredMessage(string filePath)
        {
            if (TryLoadStoredList(filePath, out GameList list, out _))
                return list.msg ?? "";
            if (!TryLoadStoredGame(filePath, out Game game, out _))
                return "";
            return game.msg ?? "";
        }

        /// <summary>
        /// Unlike the game branch, a list keeps its stored msg when the given msg is empty.
        /// </summary>
        public string BuildStoredSharePayload(string path, GameSaveKind kind, string msg)
        {
            if (TryLoadStoredList(path, out GameList list, out _))
            {
                list.ApplyLoadSaveKind(kind);
                if (!string.IsNullOrEmpty(msg))
                    list.msg = GameMessage.Clamp(msg);
                return GameRecordIo.SerializeList(list, GetShareFormat());
            }

            if (!TryLoadStoredGame(path, out Game game, out _))
                return null;

            game.ApplyLoadSaveKind(kind);
            string clamped = GameMessage.Clamp(msg);
            game.msg = clamped;
            int[][] state = kind == GameSaveKind.WithState ? game.st : null;
            // Returns null only when the file is neither a list nor a game; the serializer's own
            // result is returned as is.
            return GameRecordIo.Serialize(
                game,
                kind,
                state,
                clamped,
                GetShareFormat());
        }

        // ------------------------------------------------------------------ tray

        public void LoadFromStorage(string filePath, GameSaveKind kind)
        {
            // Sets the selection and kind directly, with no check against what the file supports,
            // before loading.
            SelectedFilePath = filePath;
            SelectedSaveKind = kind;
            DoLoad();
        }

        /// <summary>Save the current playfield into a target folder; used by tray drag-and-drop.</summary>
        public void SaveToFolder(string folderPath, string name, string msg, GameSaveKind kind, bool currentGameOnly = false)
        {
            // The msg field is updated so the panel shows the msg that is saved.
            SelectedSaveKind = kind;
            SelectedCurrentGameOnly = currentGameOnly;
            SetMsgFieldValue?.Invoke(msg ?? "");
            // The JSON is built lazily inside WriteJsonToFolder, only after the name and folder
            // checks pass.
            WriteJsonToFolder(folderPath, name, () => GetJsonForKind(kind, msg));
        }

        /// <summary>Called after the overlay confirms overwriting an existing file.</summary>
        public void CompleteSaveAfterConfirm(StringStore store, string fullPath, string json)
        {
            // Overwrites without further checks; reached either straight from WriteJsonToFolder or
            // from the UI's confirm action.
            store.Save(fullPath, json);
            PersistStore();
            SelectedFilePath = fullPath;
            RequestTreeRefresh?.Invoke();
            // The saved path goes back to the playfield caller from Open, after the tree refresh.
            onSavedCallback?.Invoke(fullPath);
        }

        private void DoSave()
        {
            // Reads the name and msg fields at call time and saves into the folder being browsed.
            SaveToFolder(CurrentParentPath, GetNameFieldValue?.Invoke(), GetMsgFieldValue?.Invoke(), SelectedSaveKind, SelectedCurrentGameOnly);
        }

        private void WriteJsonToFolder(string folderPath, string name, Func<string> jsonFactory)
        {
            if (jsonFactory == null)
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_save_empty"));
                return;
            }

            // Name checks match CreateFolderAt: null or blank is rejected and so is any slash.
            string trimmed = (name ?? "").Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.type_game_name"));
                return;
            }
            if (trimmed.Contains('/'))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.names_no_slash"));
                return;
            }

            string effectiveFolder = string.IsNullOrEmpty(folderPath) ? "RingCreator" : folderPath;
            string fullPath = StringStoreOps.CombinePath(effectiveFolder, trimmed);
            StringStore store = GetStore();
            if (store == null) return;

            // A folder with the same name blocks the save and is never replaced by a file.
            if (StringStoreOps.IsFolder(store, fullPath))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.folder_name_exists", "name", trimmed));
                return;
            }

            // The factory runs only after all cheap checks pass; for playfield saves this also
            // writes the msg into the live game or list.
            string json = jsonFactory();
            if (string.IsNullOrEmpty(json))
            {
                ShowSaveKindEmptyMessage();
                return;
            }

            // An existing file needs confirmation. The JSON is captured now, so later playfield
            // changes do not alter what the confirm action writes.
            if (StringStoreOps.IsFile(store, fullPath))
            {
                RequestConfirm?.Invoke(HexLocalization.Format("msg.confirm_overwrite", "name", trimmed, "path", fullPath),
                    () => CompleteSaveAfterConfirm(store, fullPath, json));
                return;
            }

            CompleteSaveAfterConfirm(store, fullPath, json);
        }

        private void DoLoad()
        {
            if (string.IsNullOrEmpty(SelectedFilePath))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.pick_game_load"));
                return;
            }

            StringStore store = GetStore();
            if (store == null) return;
            // Empty content is reported separately from content that fails to parse.
            string raw = store.Load(SelectedFilePath);
            if (string.IsNullOrEmpty(raw))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.no_content"));
                return;
            }

            if (!GameRecordIo.TryDeserializeRecord(raw, out Game game, out GameList list, out string error))
            {
                // The same key is used with or without a detail argument.
                ShowMessage?.Invoke(string.IsNullOrEmpty(error) ? HexLocalization.Get("msg.cannot_parse_game") : HexLocalization.Format("msg.cannot_parse_game", "detail", error));
                return;
            }
            if (list != null)
            {
                // The selected kind trims the loaded record before it is handed over, so a
                // task-only load drops solution and state.
                list.ApplyLoadSaveKind(SelectedSaveKind);
                onListLoadedCallback?.Invoke(list, SelectedFilePath);
                RequestTreeRefresh?.Invoke();
                return;
            }
            game.ApplyLoadSaveKind(SelectedSaveKind);
            onLoadedCallback?.Invoke(game, SelectedFilePath);
            RequestTreeRefresh?.Invoke();
        }

        // ------------------------------------------------------------------ unite

        /// <summary>
        /// Dropping one stored file onto another in the tree. Both files are read from the store
        /// and united into one game list, which is saved under the target's folder with the given
        /// name and message; the source and target files are then removed and the new file selected.
        /// </summary>
        public void UniteStoredLeaves(string sourcePath, string targetPath, string listName, string listMsg)
        {
            // Name checks come first, so invalid input is reported before any store reads.
            string trimmedName = (listName ?? "").Trim();
            if (string.IsNullOrEmpty(trimmedName))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.type_game_name"));
                return;
            }
            if (trimmedName.Contains('/'))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.names_no_slash"));
                return;
            }

            // Missing paths or a file dropped on itself end silently with no message.
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath) || sourcePath == targetPath)
                return;

            StringStore store = GetStore();
            if (store == null) return;

            string sourceRaw = store.Load(sourcePath);
            string targetRaw = store.Load(targetPath);
            if (string.IsNullOrEmpty(sourceRaw) || string.IsNullOrEmpty(targetRaw))
            {
                ShowMessage?.Invoke(HexLocalization.Get("gamelist.unite_failed"));
                return;
            }

            string initErr;
            // Either stored file may be a single game or a list; each parse fills one of the two
            // outputs.
            if (!GameRecordIo.TryDeserializeRecord(sourceRaw, out Game sourceGame, out GameList sourceList, out initErr))
            {
                ShowMessage?.Invoke(HexLocalization.Get("gamelist.unite_failed"));
                return;
            }
            if (!GameRecordIo.TryDeserializeRecord(targetRaw, out Game targetGame, out GameList targetList, out initErr))
            {
                ShowMessage?.Invoke(HexLocalization.Get("gamelist.unite_failed"));
                return;
            }

            // A null result means the pair cannot be united; the failure text is shown when there
            // is one.
            GameList united = GameListUnite.TryUnite(sourceGame, sourceList, targetGame, targetList, listMsg, out string failure);
            if (united == null)
            {
                ShowMessage?.Invoke(string.IsNullOrEmpty(failure) ? HexLocalization.Get("gamelist.unite_failed") : failure);
                return;
            }

            // The new list goes next to the drop target, or into the root folder when the target
            // has no parent.
            string parent = UserGamesTransferPlanner.ParentPath(targetPath);
            if (string.IsNullOrEmpty(parent))
                parent = "RingCreator";
            string destPath = StringStoreOps.CombinePath(parent, trimmedName);
            if (StringStoreOps.IsFolder(store, destPath))
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.folder_name_exists", "name", trimmedName));
                return;
            }
            // Confirmation is skipped when the destination is the target itself, since that file
            // is being replaced by the union anyway.
            if (StringStoreOps.IsFile(store, destPath) && destPath != targetPath)
            {
                RequestConfirm?.Invoke(HexLocalization.Format("msg.confirm_overwrite", "name", trimmedName, "path", destPath),
                    CompleteUnite);
                return;
            }
            CompleteUnite();

            void CompleteUnite()
            {
                // Writes the united list first, then removes each input unless it is the
                // destination, so a file that was just written is never deleted.
                store.Save(destPath, united.ToJson());
                if (sourcePath != destPath)
                    StringStoreOps.Delete(store, sourcePath);
                // The source test here is already ruled out by the early return for equal paths.
                if (targetPath != destPath && targetPath != sourcePath)
                    StringStoreOps.Delete(store, targetPath);
                PersistStore();
                SelectedFilePath = destPath;
                CurrentParentPath = parent;
                RequestTreeRefresh?.Invoke();
                // Reuses the imported message to report the new file.
                ShowMessage?.Invoke(HexLocalization.Format("msg.imported", "path", destPath));
            }
        }

        // ------------------------------------------------------------------ list creation

        /// <summary>
        /// Bundle all game files in a folder into a GameList and save it in that folder.
        /// </summary>
        public void CreateListFromFolder(string folderPath, string listName)
        {
            string trimmed = (listName ?? "").Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.type_game_name"));
                return;
            }
            if (trimmed.Contains('/'))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.names_no_slash"));
                return;
            }

            StringStore store = GetStore();
            if (store == null) return;

            string effectiveFolder = string.IsNullOrEmpty(folderPath) ? "RingCreator" : folderPath;
            // Only the folder's direct children are read; a null listing is reported as an empty
            // folder.
            var children = StringStoreOps.List(store, effectiveFolder);
            if (children == null)
            {
                ShowMessage?.Invoke(HexLocalization.Get("gamelist.folder_empty"));
                return;
            }

            // Sort files by name to give a consistent order
            var games = new List<Game>();
            var names = new List<string>();
            foreach (NodeInfo node in children)
            {
                // Subfolders, empty files and files that do not parse as a single game are skipped
                // without notice.
                if (node.IsFolder) continue;
                string raw = store.Load(node.FullPath);
                if (string.IsNullOrEmpty(raw)) continue;
                if (GameRecordIo.TryDeserialize(raw, out Game game, out _))
                {
                    games.Add(game);
                    names.Add(node.Name);
                }
            }
            if (games.Count == 0)
            {
                ShowMessage?.Invoke(HexLocalization.Get("gamelist.folder_no_games"));
                return;
            }

            // Sorts an index array instead of the games, so each game stays paired with its name.
            // For names "b", "A", "c" the order becomes 1, 0, 2 (case ignored).
            int[] order = new int[games.Count];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;
            Array.Sort(order, (a, b) => string.Compare(names[a], names[b], StringComparison.OrdinalIgnoreCase));
            var sorted = new List<Game>(games.Count);
            for (int i = 0; i < order.Length; i++)
                sorted.Add(games[order[i]]);

            // A null list ends silently with no message.
            GameList list = GameListWorkingBuffer.CreateFromGames(sorted, trimmed);
            if (list == null) return;

            // Saved in the same folder and subject to the same overwrite confirmation as any other
            // save.
            WriteJsonToFolder(effectiveFolder, trimmed, () => list.ToJson());
        }

        // ------------------------------------------------------------------ JSON helpers

        private string GetJsonForSelectedSaveKind()
        {
            return GetJsonForKind(SelectedSaveKind, GetMsgFieldValue?.Invoke());
        }

        private string GetJsonForKind(GameSaveKind kind, string msg)
        {
            // Returns null without a provider, which callers report as an empty payload.
            if (getJsonForSave == null) return null;
            string clampedMsg = GameMessage.Clamp(msg);
            ApplyMsgToCurrentGame(clampedMsg);
            // The provider receives the clamped msg and the current-game-only toggle.
            return getJsonForSave(kind, clampedMsg, SelectedCurrentGameOnly);
        }

        /// <summary>Playfield save previews must include edited results/msg, even before a Play.</summary>
        private void ApplyMsgToCurrentGame(string msg)
        {
            string clampedMsg = GameMessage.Clamp(msg);

            // Current-game-only writes to the single live game and leaves any list msg alone.
            if (SelectedCurrentGameOnly)
            {
                Game current = disp?.GameControllerSCR?.MyGameLogic?.CurrentGame;
                if (current != null)
                    current.msg = clampedMsg;
                return;
            }
            var session = disp?.GameListSessionSCR;
            // An active session's list takes the msg, and the awards bar is synced so the change
            // shows on screen.
            if (session != null && session.IsActive && session.List != null)
            {
                session.List.msg = clampedMsg;
                AwardsBarController.SyncListMessage(disp);
                return;
            }
            if (disp != null && disp.GameMode == GameModeType.Hexcreator)
            {
                // In Hexcreator mode the working buffer is created and started on demand, so its
                // list can hold the msg.
                if (disp.GameListWorking == null)
                    disp.GameListWorking = new GameListWorkingBuffer();
                disp.GameListWorking.EnsureStarted();
                if (disp.GameListWorking.List != null)
                    disp.GameListWorking.List.msg = clampedMsg;
                AwardsBarController.SyncListMessage(disp);
                return;
            }

            // With no list context, the live game, if any, takes the msg.
            Game fallback = disp?.GameControllerSCR?.MyGameLogic?.CurrentGame;
            if (fallback != null)
                fallback.msg = clampedMsg;
        }

        private void ShowSaveKindEmptyMessage()
        {
            // Reads SelectedSaveKind, so callers set it before calling this to get the message for
            // the right kind.
            if (SelectedSaveKind == GameSaveKind.WithSolution)
                ShowMessage?.Invoke(HexLocalization.Get("msg.no_solution_to_save"));
            else if (SelectedSaveKind == GameSaveKind.WithState)
                ShowMessage?.Invoke(HexLocalization.Get("msg.no_state_to_save"));
            else
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_save_empty"));
        }

        private string GetShareBaseName()
        {
            // The name field wins; then the default name from Open; then a timestamp.
            string raw = (GetNameFieldValue?.Invoke() ?? "").Trim();
            if (string.IsNullOrEmpty(raw))
                raw = string.IsNullOrEmpty(DefaultShareBaseName) ? DateTime.Now.ToString("yyyyMMdd_HHmmss") : DefaultShareBaseName;
            return raw;
        }

        public StringStore GetStore()
        {
            // A test store takes precedence over the dispatcher's store.
            if (StoreOverride != null) return StoreOverride;
            if (disp == null || disp.MyUserConf == null) return null;
            // The user store is created lazily on first access, so once the configuration exists
            // this never returns null.
            if (disp.MyUserConf.MyUserGames == null)
                disp.MyUserConf.MyUserGames = new StringStore();
            return disp.MyUserConf.MyUserGames;
        }

        private void SharePayload(string json, string baseName)
        {
            if (string.IsNullOrEmpty(json))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_share_empty"));
                return;
            }

            // Shortening is tried only for the Base64Url format, for payloads without a short id,
            // and when a dispatcher can run the coroutine.
            if (GetShareFormat() == GameShareFormat.Base64Url &&
                string.IsNullOrEmpty(GameShareCodec.ExtractShortParam(json)) &&
                disp != null)
            {
                string target = GameShareCodec.ExtractQueryTarget(QrShareUrlBuilder.EnsurePlayableUrl(json));
                if (!string.IsNullOrEmpty(target) &&
                    (target.StartsWith("g=", StringComparison.Ordinal) || target.StartsWith("gl=", StringComparison.Ordinal)))
                {
                    disp.StartCoroutine(ShareShortenedUrlRoutine(target, baseName));
                    return;
                }
            }

            // Every other case copies the payload as it is.
            SharePayloadImmediate(json, baseName);
        }

        private System.Collections.IEnumerator ShareShortenedUrlRoutine(string target, string baseName)
        {
            ApiResult result = null;
            UrlShortsApi.CreateResult created = null;
            yield return UrlShortsApi.Create(target, (res, parsed) =>
            {
                result = res;
                created = parsed;
            });

            string shareUrl;
            // On a failed shortening the long link is built from the target and copied anyway, and
            // a fallback message follows the copy message.
            if (result == null || !result.Success || created == null || string.IsNullOrEmpty(created.short_id))
            {
                shareUrl = "https://games.example/arcoring/play/current?" + target;
                SharePayloadImmediate(shareUrl, baseName);
                ShowMessage?.Invoke(HexLocalization.Get("gamelist.host_failed_fallback"));
                yield break;
            }

            // On success only the short link is copied.
            shareUrl = GameShareCodec.BuildShortShareUrl(created.short_id);
            SharePayloadImmediate(shareUrl, baseName);
        }

        private void SharePayloadImmediate(string json, string baseName)
        {
            if (string.IsNullOrEmpty(json))
            {
                ShowMessage?.Invoke(HexLocalization.Get("msg.nothing_to_share_empty"));
                return;
            }

            try
            {
                // The clipboard result chooses between the copied and the could-not-copy messages;
                // a thrown exception shows its message.
                if (PlatformGameIO.CopyPayloadToClipboard(json))
                    ShowMessage?.Invoke(HexLocalization.Get("msg.copied_clipboard"));
                else
                    ShowMessage?.Invoke(HexLocalization.Get("msg.could_not_copy_clipboard"));
            }
            catch (Exception error)
            {
                ShowMessage?.Invoke(HexLocalization.Format("msg.share_failed", "detail", error.Message));
            }
        }

        private bool TryLoadStoredGame(string filePath, out Game game, out string error)
        {
            game = null;
            error = null;
            // Unlike the list loader, this one fills error for a missing path or empty content,
            // but leaves it null when there is no store.
            if (string.IsNullOrEmpty(filePath))
            {
                error = HexLocalization.Get("msg.pick_game_load");
                return false;
            }

            StringStore store = GetStore();
            if (store == null) return false;
            string raw = store.Load(filePath);
            if (string.IsNullOrEmpty(raw))
            {
                error = HexLocalization.Get("msg.no_content");
                return false;
            }

            // Parses a single game only; list records are loaded by TryLoadStoredList, which
            // callers try first.
            return GameRecordIo.TryDeserialize(raw, out game, out error);
        }

        private bool TryLoadStoredList(string filePath, out GameList list, out string error)
        {
            list = null;
            error = null;
            if (string.IsNullOrEmpty(filePath))
                return false;

            StringStore store = GetStore();
            if (store == null) return false;
            string raw = store.Load(filePath);
            if (string.IsNullOrEmpty(raw))
                return false;

            // Fails quietly, with a null error, on a missing path, store or content.
            return GameRecordIo.TryDeserializeList(raw, out list, out error);
        }

        private GameShareFormat GetShareFormat()
        {
            GameShareFormat? format = disp?.MyUserConf?.MyGameSettings?.ShareFormat;
            // Any missing link in the settings chain gives the enum's default value.
            return format.GetValueOrDefault();
        }

        private static string NodeName(string path)
        {
            // Returns the last path segment, for example "A/b/c" gives "c"; a path with no slash
            // comes back whole.
            if (string.IsNullOrEmpty(path))
                return "";
            int slash = path.LastIndexOf('/');
            if (slash < 0)
                return path;
            return path.Substring(slash + 1);
        }

        private void PersistStore()
        {
            // Without a dispatcher configuration, changes to the store, including a test store,
            // are not written out.
            if (disp != null && disp.MyUserConf != null)
                disp.MyUserConf.SaveUserGames();
        }

        // Create the protected root folder on first open so imports/saves can succeed.
        private void EnsureProtectedRoot()
        {
            StringStore store = GetStore();
            if (store == null) return;
            // Persists only when the call reports that it had to create the root.
            if (StringStoreOps.EnsureProtectedRoot(store))
                PersistStore();
        }

        private void EnsureImportFolder()
        {
            StringStore store = GetStore();
            if (store == null) return;
            string importFolder = StringStoreOps.GetImportFolderPath();
            // Created only when missing, and persisted at once so the import that follows targets
            // a saved folder.
            if (!StringStoreOps.IsFolder(store, importFolder))
            {
                StringStoreOps.CreateFolder(store, importFolder);
                PersistStore();
            }
        }
    }
}
