/*
 * Holds a single user input event: its type and the clicked cell. Init and SetNoEvent reset it to
 * no event. The typed accessors return the cell only when the type matches that field, so asking
 * for the play-field cell after a choice-field click yields null.
 */
using Assets.Scripts.Util;

namespace Assets.Scripts.Scenes.SelleRix {

using Prefabs;

public class UserEvent : Initiable {

    // **************************************************************

    public UserEventType EventType;
    public HexaScript ClickedCell;

    // **************************************************************

    public void Init() {
        this.EventType = UserEventType.NONE;
        // Clearing the cell with the type keeps a stale cell out of the public field after a
        // reset.
        this.ClickedCell = null;
    }


    public void SetNoEvent() {
        this.Init();
    }


    public bool IsPfCellClicked() {
        return (this.EventType == UserEventType.PLAY_FIELD_CLICKED);
    }


    public bool IsCfCellClicked() {
        return (this.EventType == UserEventType.CHOICE_FIELD_CLICKED);
    }


    public HexaScript ClickedPfCell {
        get {
            if (!this.IsPfCellClicked()) {
                return null;
            }

            return this.ClickedCell;
        }
    }


    public HexaScript ClickedCfCell {
        get {
            if (!this.IsCfCellClicked()) {
                return null;
            }

            return this.ClickedCell;
        }
    }

    // **************************************************************

} // UserEvent
} // namespace Assets.Scripts.Scenes.SelleRix
