/*
 * Sets up a grid-backed play or choose field. Init stores the controller, creates a SquarePointArr
 * grid on first use, lays it out inside the inner rectangle and fills each empty slot with a
 * prefab instance. It then stretches and colors the background sprite over the outer rectangle and
 * caches the grid's borders. setRectangles must run before Init, because both layout steps read
 * those rectangles. InitHpArrContent and ResetHexas re-run each cell's Init with the display's
 * game settings; ResetHexas expects every slot to hold a cell already.
 */
using Assets.Scripts.Scenes.SelleRix;
using Assets.Scripts.Util;
using Assets.Scripts.Util.HexagonUtil;
using Prefabs;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FieldScript : MonoBehaviour
{
    public FieldType MyFieldType { get; set; }

    public Boolean IsPlayField => MyFieldType == FieldType.PlayField;
    public Boolean IsChooseField => MyFieldType == FieldType.ChooseField;

    private Rectangle rectOuter;
    private Rectangle rectInner;

    public void setRectangles(Rectangle rectOuter, Rectangle rectInner)
    {
        this.rectOuter = rectOuter;
        this.rectInner = rectInner;
    }

    public GameObject BackgroundGO;

    private GameControllerScript ctrScript;

    public GameControllerScript Controller
    {
        get => ctrScript;
    }

    /// <summary>
    /// Game mode of the controller's display, or the default value when
    /// there is no controller or display.
    /// </summary>
    public GameModeType ResolveGameMode()
    {
        return ctrScript?.Disp?.GameMode ?? default;
    }

    public ICellGrid<HexaScript> HpArr => hpArr;

    private float leftBorderX;
    private float rightBorderX;
    private float bottomBorderY;
    private float topBorderY;
    public Dictionary<HexaState, SortedSet<HexaScript>> HexasByState = new Dictionary<HexaState, SortedSet<HexaScript>>();

    private ICellGrid<HexaScript> hpArr;

    private Boolean InitializeComplete = false;

    public void Init(GameControllerScript ctr, Color backgroundColor, int columnCount, int halfRowCount)
    {
        this.ctrScript = ctr;
        // The grid is created only once, so a repeated Init re-lays out the existing grid and
        // keeps the cells already placed in it.
        if (hpArr == null)
        {
            hpArr = new SquarePointArr<HexaScript>();
        }
        hpArr.Init(rectInner, columnCount, halfRowCount, 1, 1);
        InitHpArrContent();

        Transform tr = BackgroundGO.transform;
        tr.localPosition = new Vector3((float)rectOuter.MiddleX(), (float)rectOuter.MiddleY(), tr.localPosition.z);
        tr.localScale = new Vector3((float)rectOuter.Width(), (float)rectOuter.Height(), 1f);
        GameObject bgGo = tr.gameObject;
        SpriteRenderer spriteRenderer = bgGo.GetComponent<SpriteRenderer>();
        // Choose fields take their order from ChoiceFieldIcons; other fields use -10, which draws
        // the background behind sprites at the default order 0.
        spriteRenderer.sortingOrder = IsChooseField ? ChoiceFieldIcons.BackgroundSortingOrder : -10;
        spriteRenderer.color = backgroundColor;

        // Borders are copied only after hpArr.Init has laid out the grid, so the border getters
        // return 0 until Init has run.
        leftBorderX = (float)hpArr.leftBorderX;
        rightBorderX = (float)hpArr.rightBorderX;
        bottomBorderY = (float)hpArr.bottomBorderY;
        topBorderY = (float)hpArr.topBorderY;
        // Set last, so isInitializeComplete reports true only after every step above has finished.
        InitializeComplete = true;
    }

    public void SetBackgroundColor(Color backgroundColor)
    {
        if (BackgroundGO == null)
        {
            return;
        }

        SpriteRenderer spriteRenderer = BackgroundGO.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = backgroundColor;
        }
    }

    public void InitHpArrContent()
    {
        var factors = ctrScript.gamset.GetCellScaleMults(isSquare: true);
        float slotWidth = factors.x;
        float slotHeight = factors.y;

        // Falls back to the Hexa prefab when no Square prefab can be loaded from Resources.
        GameObject hexSquare = Resources.Load<GameObject>("Prefabs/Square");
        if (hexSquare == null)
        {
            hexSquare = Resources.Load<GameObject>("Prefabs/Hexa");
        }

        for (int x = 0; x < hpArr.GetColumnCount(); x++)
        {
            // The row count is read per column, so columns may hold different numbers of cells.
            for (int y = 0; y < hpArr.GetRowCount(x); y++)
            {
                HexaPoint hp = hpArr.GetPoint(x, y);
                HexaScript hqs = hpArr.GetObj(x, y);
                if (hqs == null)
                {
                    GameObject hqo = Instantiate(hexSquare, transform);
                    hqs = hqo.GetComponent<HexaScript>();
                    hpArr.SetObjByIdx(hqs, x, y);
                    hqo.transform.localPosition = new Vector3(hp.WorldX, hp.WorldY, 0f);
                    // The slot factor is multiplied by the grid's common multiplier; for example,
                    // a factor of 0.9 and CommonMult 2 give a scale of 1.8.
                    hqo.transform.localScale = new Vector3(slotWidth * hpArr.CommonMult, slotHeight * hpArr.CommonMult, 0f);
                    hqs.MyPoint = hp;
                    hqs.MyFieldScript = this;
                }
                // This runs for every cell, both new and reused, so calling it again also resets
                // existing cells.
                hqs.Init(ctrScript.Disp.MyUserConf.MyGameSettings);
            }
        }
    }

    public Boolean isInitializeComplete()
    {
        return InitializeComplete;
    }

    /// <summary>
    /// Re-initializes every owned hexa back to its default state.
    /// </summary>
    public void ResetHexas()
    {
        if (hpArr == null)
        {
            return;
        }
        for (int x = 0; x < hpArr.GetColumnCount(); x++)
        {
            for (int y = 0; y < hpArr.GetRowCount(x); y++)
            {
                hpArr.GetObj(x, y).Init(ctrScript.Disp.MyUserConf.MyGameSettings);
            }
        }
    }

    void Update()
    {
    }

    public float getLeftBorderX()
    {
        return leftBorderX;
    }

    public float getRightBorderX()
    {
        return rightBorderX;
    }

    public float getBottomBorderY()
    {
        return bottomBorderY;
    }

    public float getTopBorderY()
    {
        return topBorderY;
    }

    public ICellGrid<HexaScript> getHpArr()
    {
        // The null-forgiving operator only silences the compiler; before Init this still returns
        // null.
        return hpArr!;
    }
}
