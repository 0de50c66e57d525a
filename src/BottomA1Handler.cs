/*
 * Handles taps on a bottom item bar that holds five paid items and a slide button. Start finds the
 * shooter, the stage manager and each button by name, loads an on and an off sprite per item, and
 * draws each button from the DataManager counts. OnMouseDown maps the tap's world position to one
 * button box. It then spends one owned item, or else a ruby price, or else opens the shop, and
 * after a spend it calls the matching StageManager action and logs an analytics event chosen by
 * game mode. The num fields are local copies of the counts, and the SetButton methods keep them in
 * step with the labels.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Analytics;

public class BottomA1Handler : MonoBehaviour
{
    private GameObject bShooter;
    private BallShooter bShooterScript;
    /// <summary>
    /// Found by name in Start, and used by every tap branch, so Start must run before any tap is
    /// handled.
    /// </summary>
    private GameObject stageMgr;
    private StageManager stageMgrScript;

    /// <summary>
    /// Buttons found by name; the first child of each must carry the TextMesh that shows its count
    /// or its ruby price.
    /// </summary>
    private GameObject buttonLightening;
    private GameObject buttonBallAdd;
    private GameObject buttonDel1Line;
    private GameObject buttonLaserGem;
    private GameObject buttonDefense;

    private TextMesh textLighteningNum;
    private TextMesh textBallAddNum;
    private TextMesh textDel1Line;
    private TextMesh textLaserGem;
    private TextMesh textDefense;

    /// <summary>
    /// Local copies of the owned counts, seeded from DataManager in Start and lowered by one here
    /// after each successful item spend, so a label changes without rereading DataManager.
    /// </summary>
    private int numLightening;
    private int numBallAdd;
    private int numDel1Line;
    private int numLaserGem;
    private int numDefense;

    /// <summary>
    /// The 00 sprite shows while a count is positive, and the 01 sprite shows when it is zero or
    /// below.
    /// </summary>
    private Sprite sprLighteningOn, sprLighteningOff;
    private Sprite sprBallAddOn, sprBallAddOff;
    private Sprite sprDel1LineOn, sprDel1LineOff;
    private Sprite sprLaserGemOn, sprLaserGemOff;
    private Sprite sprDefenseOn, sprDefenseOff;

    // Start is called before the first frame update
    void Start()
    {
        // GameObject.Find returns null when no active object has the name, and the GetComponent
        // call after it would then throw, so these objects must exist and be active when Start
        // runs.
        bShooter = GameObject.Find("Shooter");
        bShooterScript = bShooter.GetComponent<BallShooter>();

        stageMgr = GameObject.Find("StageManager");
        stageMgrScript = stageMgr.GetComponent<StageManager>();

        sprLighteningOn = Resources.Load<Sprite>("sprite/item_lighting00");
        sprLighteningOff = Resources.Load<Sprite>("sprite/item_lighting01");
        sprBallAddOn = Resources.Load<Sprite>("sprite/item_ball00");
        sprBallAddOff = Resources.Load<Sprite>("sprite/item_ball01");
        sprDel1LineOn = Resources.Load<Sprite>("sprite/item_del1line00");
        sprDel1LineOff = Resources.Load<Sprite>("sprite/item_del1line01");
        sprLaserGemOn = Resources.Load<Sprite>("sprite/item_lasergem00");
        sprLaserGemOff = Resources.Load<Sprite>("sprite/item_lasergem01");
        sprDefenseOn = Resources.Load<Sprite>("sprite/item_defense00");
        sprDefenseOff = Resources.Load<Sprite>("sprite/item_defense01");

        buttonLightening = GameObject.Find("button_lighting");
        buttonBallAdd = GameObject.Find("button_balls");
        buttonDel1Line = GameObject.Find("button_del1line");
        buttonLaserGem = GameObject.Find("button_lasergem");
        buttonDefense = GameObject.Find("button_defense");

        // GetChild(0) takes the first child of each button as its label.
        textLighteningNum = buttonLightening.transform.GetChild(0).GetComponent<TextMesh>();
        textBallAddNum = buttonBallAdd.transform.GetChild(0).GetComponent<TextMesh>();
        textDel1Line = buttonDel1Line.transform.GetChild(0).GetComponent<TextMesh>();
        textLaserGem = buttonLaserGem.transform.GetChild(0).GetComponent<TextMesh>();
        textDefense = buttonDefense.transform.GetChild(0).GetComponent<TextMesh>();

        // The lightning and delete-line setters take no on flag; the other three buttons start
        // fully opaque.
        SetButtonLightening(DataManager.Instance.GetLighteningCount());
        SetButtonBallAdd(DataManager.Instance.GetBallAddCount(), true);
        SetButtonDel1Line(DataManager.Instance.GetDel1LineCount());
        SetButtonLaserGem(DataManager.Instance.GetLaserGemCount(), true);
        SetButtonDefense(DataManager.Instance.GetDefenseCount(), true);
    }

    /// <summary>
    /// Stores the count, then picks the sprite and label. A positive count shows "x N" on the on
    /// sprite; zero or less shows the off sprite and the 100 ruby price, the amount the lightning
    /// tap charges when no item is owned. For example, 3 gives "x 3", and 0 gives the price.
    /// </summary>
    public void SetButtonLightening(int _value)
    {
        numLightening = _value;
        if (_value > 0)
        {
            buttonLightening.GetComponent<SpriteRenderer>().sprite = sprLighteningOn;
            textLighteningNum.text = "x " + _value;
        }
        else
        {
            buttonLightening.GetComponent<SpriteRenderer>().sprite = sprLighteningOff;
            textLighteningNum.text = "    " + 100;
        }
    }

    public void SetButtonDel1Line(int _value)
    {
        numDel1Line = _value;
        if (_value > 0)
        {
            buttonDel1Line.GetComponent<SpriteRenderer>().sprite = sprDel1LineOn;
            textDel1Line.text = "x " + _value;
        }
        else
        {
            buttonDel1Line.GetComponent<SpriteRenderer>().sprite = sprDel1LineOff;
            textDel1Line.text = "    " + 100;
        }
    }

    /// <summary>
    /// Works like the lightning setter, and adds an on flag that sets the alpha of both sprite and
    /// label to 1.0 or 0.4, keeping the RGB values. The label reads 200 because the add-balls ruby
    /// path charges 200.
    /// </summary>
    public void SetButtonBallAdd(int _value, bool on = true)
    {
        numBallAdd = _value;
        if (_value > 0)
        {
            buttonBallAdd.GetComponent<SpriteRenderer>().sprite = sprBallAddOn;
            textBallAddNum.text = "x " + _value;
        }
        else
        {
            buttonBallAdd.GetComponent<SpriteRenderer>().sprite = sprBallAddOff;
            textBallAddNum.text = "    " + 200;
        }

        // Color is a struct, so the copy is edited and then written back; the label gets the same
        // colour so both dim together.
        Color objColor = buttonBallAdd.GetComponent<SpriteRenderer>().color;
        if (on)
        {
            objColor.a = 1.0f;
        }
        else
        {
            objColor.a = 0.4f;
        }
        buttonBallAdd.GetComponent<SpriteRenderer>().color = objColor;
        textBallAddNum.color = objColor;
    }

    /// <summary>
    /// Same pattern as the add-balls setter, with the 100 ruby price that the laser-gem tap
    /// charges.
    /// </summary>
    public void SetButtonLaserGem(int _value, bool on = true)
    {
        numLaserGem = _value;
        if (_value > 0)
        {
            buttonLaserGem.GetComponent<SpriteRenderer>().sprite = sprLaserGemOn;
            textLaserGem.text = "x " + _value;
        }
        else
        {
            buttonLaserGem.GetComponent<SpriteRenderer>().sprite = sprLaserGemOff;
            textLaserGem.text = "    " + 100;
        }

        Color objColor = buttonLaserGem.GetComponent<SpriteRenderer>().color;
        if (on)
        {
            objColor.a = 1.0f;
        }
        else
        {
            objColor.a = 0.4f;
        }
        buttonLaserGem.GetComponent<SpriteRenderer>().color = objColor;
        textLaserGem.color = objColor;
    }

    /// <summary>
    /// Same pattern again, with the 100 ruby price of the defense tap.
    /// </summary>
    public void SetButtonDefense(int _value, bool on = true)
    {
        numDefense = _value;
        if (_value > 0)
        {
            buttonDefense.GetComponent<SpriteRenderer>().sprite = sprDefenseOn;
            textDefense.text = "x " + _value;
        }
        else
        {
            buttonDefense.GetComponent<SpriteRenderer>().sprite = sprDefenseOff;
            textDefense.text = "    " + 100;
        }

        Color objColor = buttonDefense.GetComponent<SpriteRenderer>().color;
        if (on)
        {
            objColor.a = 1.0f;
        }
        else
        {
            objColor.a = 0.4f;
        }
        buttonDefense.GetComponent<SpriteRenderer>().color = objColor;
        textDefense.color = objColor;
    }

    /// <summary>
    /// Unity calls this when the object's collider is pressed. Buttons are told apart by
    /// world-space boxes in one row, y between -7.2 and -6.0, and each matched box returns, so one
    /// tap triggers at most one button. All taps are ignored while any popup is open.
    /// </summary>
    void OnMouseDown()
    {
        if (stageMgrScript.IsAnyPopup())
            return;

        // Turns the screen mouse position into world units; only x and y are tested against the
        // boxes.
        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (tp.x > (-4.5f) && tp.x < (-3.2f) &&
            tp.y > (-7.2f) && tp.y < (-6.0f))
        {
            // Leftmost box, x -4.5 to -3.2: it logs the slide event and asks StageManager to
            // switch the bottom UI with argument 2.
            DataManager.Instance.LogEvent("item_slide_button", "Stage_count", stageMgrScript.GetSelectedStage());
            stageMgrScript.SwitchBottomUI(true, 2);
            return;
        }

        if (tp.x > (-2.9f) && tp.x < (-1.7f) &&
            tp.y > (-7.2f) && tp.y < (-6.0f))
        {
            // Lightning box, x -2.9 to -1.7. An item is paid for only when DoExpense returns 0.
            // Because && short-circuits, the item spend is skipped when none are owned. A failed
            // item spend falls through to a 100 ruby spend, and if that also fails the shop opens.
            if (numLightening > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Lightening, 1) == 0)
            {
                // pay with gems
                numLightening--;
                // The count drops before the redraw, so spending the last one switches the button
                // to the off sprite and the price.
                SetButtonLightening(numLightening);
                stageMgrScript.DoDamageLightening();
                // 100-balls mode is checked before classic, so it wins if both report true;
                // classic events always log stage 0.
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Click_item1", "Stage_count", stageMgrScript.GetSelectedStage());
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Click_item1", "Stage_count", 0);
                }
                else
                {
                    DataManager.Instance.LogEvent("Click_item1", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else if (DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 100) == 0)
            {
                // pay with ruby
                stageMgrScript.DoDamageLightening();
                // Reached after 100 rubies were spent; numLightening and the label are left
                // unchanged.
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Buy_item1", "Stage_count", stageMgrScript.GetSelectedStage());
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Buy_item1", "Stage_count", 0);
                }
                else
                {
                    DataManager.Instance.LogEvent("Buy_item1", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else
            {
                // pay with direct cash
                stageMgrScript.PopupShop(true, 1);
                // Both spends failed: the shop popup opens, and Open_Shop logs select 6 in
                // 100-balls mode and 4 otherwise.
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("Open_Shop", "select", 6);
                }
                else
                {
                    DataManager.Instance.LogEvent("Open_Shop", "select", 4);
                }
            }
            return;
        }

        // Add-balls box, x -1.3 to -0.1.
        if (tp.x < (-0.1f) && tp.x > (-1.3f) &&
            tp.y > (-7.2f) && tp.y < (-6.0f))
        {
            // CanUseAddBallsItem is checked before any spend, so a refused tap costs nothing.
            if (! stageMgrScript.CanUseAddBallsItem())
                return;

            if (numBallAdd > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.AddBalls, 1) == 0)
            {
                // pay with gems
                numBallAdd--;
                // on=false dims the button to 0.4 alpha after use; within this class only Start
                // passes true.
                SetButtonBallAdd(numBallAdd, false);
                stageMgrScript.DoAddBalls();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Click_item2", "Stage_count", stageMgrScript.GetSelectedStage());
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Click_item2", "Stage_count", 0);
                }
                else
                {
                    DataManager.Instance.LogEvent("Click_item2", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else if (DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 200) == 0)
            {
                // pay with ruby
                SetButtonBallAdd(0, false);
                // The setter call just above stores 0 in numBallAdd and shows the 200 price
                // dimmed, after 200 rubies were spent.
                stageMgrScript.DoAddBalls();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Buy_item2", "Stage_count", stageMgrScript.GetSelectedStage());
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Buy_item2", "Stage_count", 0);
                }
                else
                {
                    DataManager.Instance.LogEvent("Buy_item2", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else
            {
                // pay with direct cash
                stageMgrScript.PopupShop(true, 1);
                // Shop fallback for add balls logs select 7 in 100-balls mode and 5 otherwise.
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("Open_Shop", "select", 7);
                }
                else
                {
                    DataManager.Instance.LogEvent("Open_Shop", "select", 5);
                }
            }
            return;
        }

        // Delete-line box, x 0.2 to 1.4. It runs no availability check before paying, and its shop
        // fallback logs no event.
        if (tp.x < (1.4f) && tp.x > (0.2f) &&
            tp.y > (-7.2f) && tp.y < (-6.0f))
        {
            if (numDel1Line > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Del1Line, 1) == 0)
            {
                // pay with gems
                numDel1Line--;
                SetButtonDel1Line(numDel1Line);
                stageMgrScript.DoDel1Line();
                if (stageMgrScript.Is100ballsMode())
                {
                    // In 100-balls and classic modes this item's events carry no stage parameter.
                    DataManager.Instance.LogEvent("100b_Click_item3");
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Click_item3");
                }
                else
                {
                    DataManager.Instance.LogEvent("Click_item3", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else if (DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 100) == 0)
            {
                // pay with ruby
                SetButtonDel1Line(0);
                // SetButtonDel1Line(0) just above stores 0 in numDel1Line and shows the 100 price.
                stageMgrScript.DoDel1Line();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Buy_item3");
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Buy_item3");
                }
                else
                {
                    DataManager.Instance.LogEvent("Buy_item3", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else
            {
                // pay with direct cash
                stageMgrScript.PopupShop(true, 1);
            }
            return;
        }

        // Laser-gem box, x 1.7 to 2.9. CanUseLaserGemItem is checked before any spend, so a
        // refused tap costs nothing.
        if (tp.x < (2.9f) && tp.x > (1.7f) &&
            tp.y > (-7.2f) && tp.y < (-6.0f))
        {
            if (! stageMgrScript.CanUseLaserGemItem())
                return;

            if (numLaserGem > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.LaserGem, 1) == 0)
            {
                // pay with gems
                numLaserGem--;
                // Like add balls, the button is redrawn at 0.4 alpha after use.
                SetButtonLaserGem(numLaserGem, false);
                stageMgrScript.DoLaserGem();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Click_item4");
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Click_item4");
                }
                else
                {
                    DataManager.Instance.LogEvent("Click_item4", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else if (DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 100) == 0)
            {
                // pay with ruby
                SetButtonLaserGem(0, false);
                // The setter call above zeroes numLaserGem and dims the button after 100 rubies
                // were spent.
                stageMgrScript.DoLaserGem();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Buy_item4");
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Buy_item4");
                }
                else
                {
                    DataManager.Instance.LogEvent("Buy_item4", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else
            {
                // pay with direct cash
                stageMgrScript.PopupShop(true, 1);
            }
            return;
        }

        // Defense box, x 3.2 to 4.4. It is gated by CanUseDefenseItem and follows the same payment
        // order with a 100 ruby price, and DoGenDefenseBlocks is its effect.
        if (tp.x < (4.4f) && tp.x > (3.2f) &&
            tp.y > (-7.2f) && tp.y < (-6.0f))
        {
            if (! stageMgrScript.CanUseDefenseItem())
                return;

            if (numDefense > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Defense, 1) == 0)
            {
                // pay with gems
                numDefense--;
                // The count drops first, then the button is redrawn dimmed.
                SetButtonDefense(numDefense, false);
                stageMgrScript.DoGenDefenseBlocks();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Click_item5");
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Click_item5");
                }
                else
                {
                    DataManager.Instance.LogEvent("Click_item5", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else if (DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 100) == 0)
            {
                // pay with ruby
                SetButtonDefense(0, false);
                // The setter call above zeroes numDefense after 100 rubies were spent.
                stageMgrScript.DoGenDefenseBlocks();
                if (stageMgrScript.Is100ballsMode())
                {
                    DataManager.Instance.LogEvent("100b_Buy_item5");
                }
                else if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Buy_item5");
                }
                else
                {
                    DataManager.Instance.LogEvent("Buy_item5", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            else
            {
                // pay with direct cash
                stageMgrScript.PopupShop(true, 1);
            }
            // A tap between the boxes or outside the row matches none of them and does nothing.
            return;
        }
    }
}
