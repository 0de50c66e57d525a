/*
 * Handles the lower bar shown during shooting. A centre box withdraws the balls in flight, and a
 * right box undoes the last shot for 200 rubies. Start seeds numRuby from DataManager, and the
 * undo button is drawn opaque only while at least 200 rubies are held.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Analytics;

public class BottomBHandler : MonoBehaviour
{
    private GameObject bShooter;
    private BallShooter bShooterScript;

    private GameObject stageMgr;
    private StageManager stageMgrScript;

    private GameObject buttonUndo;
    private TextMesh textUndo;
    private int numRuby;

    // Start is called before the first frame update
    void Start()
    {
        bShooter = GameObject.Find("Shooter");
        bShooterScript = bShooter.GetComponent<BallShooter>();

        stageMgr = GameObject.Find("StageManager");
        stageMgrScript = stageMgr.GetComponent<StageManager>();

        buttonUndo = GameObject.Find("button_undo");
        textUndo = buttonUndo.transform.GetChild(0).GetComponent<TextMesh>();

        SetButtonUndo(DataManager.Instance.GetRubyCount());
    }

    public void SetButtonUndo(int _value)
    {
        numRuby = _value;

        // The label always shows the 200 price, and only the alpha follows affordability; for
        // example, 150 rubies gives 0.4.
        textUndo.text = "    " + 200;
        Color objColor = buttonUndo.GetComponent<SpriteRenderer>().color;
        if (_value >= 200)
        {
            objColor.a = 1.0f;
        }
        else
        {
            objColor.a = 0.4f;
        }
        buttonUndo.GetComponent<SpriteRenderer>().color = objColor;
        textUndo.color = objColor;
    }

    void OnMouseDown()
    {
        // Taps are ignored only in the Result status, not while popups are open.
        if (stageMgrScript.Get_CurrStatus() == StageStatus.Result)
        {
            return;
        }

        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (-1.7f < tp.x && tp.x < 1.7f &&
            -7.8f < tp.y && tp.y < -6.2f)
        {
            // reset ball numbers
            bShooterScript.StopShootingAndWithdrawBalls();
            return;
        }

        // The withdraw box is checked before this return, so withdrawing still works in 100-balls
        // mode but undo does not.
        if (stageMgrScript.Is100ballsMode())
        {
            return;
        }

        if (tp.x < (4.2f) && tp.x > (2.6f) &&
            tp.y > (-7.7f) && tp.y < (-6.3f))
        {
            // numRuby gates the spend and is lowered locally only after DoExpense returns 0;
            // otherwise the tap does nothing.
            if (numRuby >= 200 &&
                DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 200) == 0)
            {
                numRuby = numRuby - 200;
                SetButtonUndo(numRuby);
                bShooterScript.UndoShooting();
                // The undo sound plays only when the sound option is on.
                if (AudioManager.Instance.GetSoundOption())
                {
                    stageMgrScript.PlayUndoTurnSound();
                }

                if (stageMgrScript.IsClassicMode())
                {
                    DataManager.Instance.LogEvent("classic_Buy_item3", "Stage_count", 0);
                }
                else
                {
                    DataManager.Instance.LogEvent("Buy_item3", "Stage_count", stageMgrScript.GetSelectedStage());
                }
            }
            return;
        }
    }
}
