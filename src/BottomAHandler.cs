/*
 * Combines the drag-ball aiming bar with two paid item buttons: lightning on the left and add
 * balls on the right. Start finds the shooter, the stage manager, the drag ball and the buttons by
 * name, loads on and off sprites, and draws both buttons from the DataManager counts. Dragging and
 * releasing aim and fire as on the aiming bar. OnMouseDown tries an owned item first, then a ruby
 * price, then opens the shop, and after a spend it calls the matching StageManager action and logs
 * an event chosen by game mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Analytics;

public class BottomAHandler : MonoBehaviour
{
    private GameObject bShooter;
    private BallShooter bShooterScript;

    private GameObject stageMgr;
    private StageManager stageMgrScript;
    private GameObject dragBall;

    private GameObject buttonLightening;
    private GameObject buttonBallAdd;

    private TextMesh textLighteningNum;
    private TextMesh textBallAddNum;

    /// <summary>
    /// Local copies of the owned counts. numBallAdd is kept only by its callers, because
    /// SetButtonBallAdd here never stores its argument.
    /// </summary>
    private int numLightening;
    private int numBallAdd;

    private Sprite sprLighteningOn, sprLighteningOff;
    private Sprite sprBallAddOn, sprBallAddOff;

    // Start is called before the first frame update
    void Start()
    {
        bShooter = GameObject.Find("Shooter");
        bShooterScript = bShooter.GetComponent<BallShooter>();

        stageMgr = GameObject.Find("StageManager");
        stageMgrScript = stageMgr.GetComponent<StageManager>();
        dragBall = GameObject.Find("DragBall");

        sprLighteningOn = Resources.Load<Sprite>("sprite/button_lighting");
        sprLighteningOff = Resources.Load<Sprite>("sprite/button_lighting_off");
        sprBallAddOn = Resources.Load<Sprite>("sprite/button_balls");
        sprBallAddOff = Resources.Load<Sprite>("sprite/button_balls_off");
        buttonLightening = GameObject.Find("button_lighting");
        buttonBallAdd = GameObject.Find("button_balls");

        textLighteningNum = buttonLightening.transform.GetChild(0).GetComponent<TextMesh>();
        textBallAddNum = buttonBallAdd.transform.GetChild(0).GetComponent<TextMesh>();

        SetButtonLightening(DataManager.Instance.GetLighteningCount());
        // Assigned here before the setter runs, since the setter does not record the count.
        numBallAdd = DataManager.Instance.GetBallAddCount();
        SetButtonBallAdd(numBallAdd, true);
    }

    /// <summary>
    /// A positive count shows "x N" on the on sprite; zero or less shows the off sprite and the 100
    /// ruby price that the lightning tap charges.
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

    /// <summary>
    /// Only draws the button: "x N" or the 200 ruby price, and an alpha of 1.0 when on or 0.4 when
    /// off for both sprite and label. Color is a struct, so the copy is changed and then written
    /// back.
    /// </summary>
    public void SetButtonBallAdd(int _value, bool on = true)
    {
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

    void OnMouseDrag()
    {
        if (stageMgrScript.IsAnyPopup())
        {
            return;
        }

        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        float fx = tp.x;
        // Same drag mapping as the aiming bar: |x| over 2.5 is ignored, x is clamped to ±1.79, and
        // a = -fx/1.8*90, so x=-1.79 gives 89.5.
        if (fx > 2.5f || fx < -2.5f)
            return;

        if (fx > 1.79f)         fx = 1.79f;
        else if (fx < -1.79f)   fx = -1.79f;
        dragBall.transform.position = new Vector3(fx, -6.5f, -0.2f);
        float a = (-fx / 1.8f) * 90.0f;

        bShooterScript.DrawBallTrack(a);
    }

    private void OnMouseUp()
    {
        if (stageMgrScript.IsAnyPopup())
        {
            return;
        }

        // The drag ball is reset before the position tests, so it returns to the centre whether or
        // not the shot starts.
        dragBall.transform.position = new Vector3(0.0f, -6.5f, -0.2f);

        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Debug.Log("mouse up y:" + tp);

        // A release above y -3.2 cancels the track; a release inside x ±2.3 and above y -7.0
        // starts the shot; anywhere else clears the track.
        if (tp.y > (-3.2f))
        {
            bShooterScript.RemoveTrackBalls();
            return;
        }

        if (tp.x > (-2.3f) && tp.x < (2.3f) && tp.y > (-7.0f))
        {
            stageMgrScript.CurrStatus_ShotStart();
        }
        else
        {
            bShooterScript.RemoveTrackBalls();
        }

        return;
    }

    void OnMouseDown()
    {
        if (stageMgrScript.IsAnyPopup())
        {
            return;
        }

        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // Left box, x -4.2 to -2.6, y -7.7 to -6.3. An item is paid for only when DoExpense
        // returns 0. && skips the item spend when none are owned, and a failed item spend falls
        // through to a 100 ruby spend.
        if (tp.x > (-4.2f) && tp.x < (-2.6f) &&
            tp.y > (-7.7f) && tp.y < (-6.3f))
        {
            if (numLightening > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Lightening, 1) == 0)
            {
                // pay with gems
                numLightening--;
                // The count drops before the redraw, so spending the last one shows the off sprite
                // and the price.
                SetButtonLightening(numLightening);
                stageMgrScript.DoDamageLightening();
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
                // The ruby path leaves numLightening and the label unchanged; 100-balls mode is
                // checked before classic mode.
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
                // Shop fallback logs Open_Shop with select 6 in 100-balls mode and 4 otherwise.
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

        if (tp.x < (4.2f) && tp.x > (2.6f) &&
            tp.y > (-7.7f) && tp.y < (-6.3f))
        {
            // Right box. CanUseAddBallsItem is checked before any spend, so a refused tap costs
            // nothing.
            if (! stageMgrScript.CanUseAddBallsItem())
                return;

            if (numBallAdd > 0 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.AddBalls, 1) == 0)
            {
                // pay with gems
                numBallAdd--;
                // The count is lowered first, then the button is redrawn at 0.4 alpha to mark the
                // item as used.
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
                // The ruby path charges 200 and redraws the button with 0, dimmed, but numBallAdd
                // itself is left unchanged.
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
                // Shop fallback logs select 7 in 100-balls mode and 5 otherwise.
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
    }
}
