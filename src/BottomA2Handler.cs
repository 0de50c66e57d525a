/*
 * Drives an aiming bar. Dragging moves a drag ball along a fixed row and redraws the shot track;
 * releasing either starts the shot or clears the track; two tap boxes switch the bottom UI or use
 * the golden aim. Start must run first, because every handler uses the objects it finds by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Analytics;

public class BottomA2Handler : MonoBehaviour
{
    private GameObject bShooter;
    private BallShooter bShooterScript;

    private GameObject stageMgr;
    private StageManager stageMgrScript;
    private GameObject dragBall;

    private GameObject buttonGoldenAim;
    private Sprite sprGoldenAimOn, sprGoldenAimOff;

    // Start is called before the first frame update
    void Start()
    {
        bShooter = GameObject.Find("Shooter");
        bShooterScript = bShooter.GetComponent<BallShooter>();

        stageMgr = GameObject.Find("StageManager");
        stageMgrScript = stageMgr.GetComponent<StageManager>();
        dragBall = GameObject.Find("DragBall");

        sprGoldenAimOn = Resources.Load<Sprite>("sprite/button_golden_aim_on");
        sprGoldenAimOff = Resources.Load<Sprite>("sprite/button_golden_aim_off");
        buttonGoldenAim = GameObject.Find("button_aim");

        // The button shows the on sprite when CanUseGoldenAim returns anything other than zero.
        SetButtonGoldenAim((stageMgrScript.CanUseGoldenAim() != 0), 1);
    }

    public void SetButtonGoldenAim(bool _on, int _value = 1)
    {
        if (_on)
        {
            buttonGoldenAim.GetComponent<SpriteRenderer>().sprite = sprGoldenAimOn;
        }
        else
        {
            buttonGoldenAim.GetComponent<SpriteRenderer>().sprite = sprGoldenAimOff;
        }
    }

    void OnMouseDrag()
    {
        if (stageMgrScript.IsAnyPopup())
        {
            return;
        }

        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        float fx = tp.x;
        // Drags more than 2.5 from the centre are ignored. Within range, x is clamped to ±1.79 and
        // mapped linearly with a = -fx/1.8*90, so x=0.9 gives -45, and the clamp keeps a within
        // ±89.5.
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

        // The drag ball goes back to the centre on every release made while no popup is open.
        dragBall.transform.position = new Vector3(0.0f, -6.5f, -0.2f);

        Vector3 tp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Debug.Log("mouse up y:" + tp);

        // A release above y -3.2 cancels. Otherwise the shot starts only inside x ±2.3 and above y
        // -7.0, and any other position clears the track.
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

        if (tp.x > (-4.2f) && tp.x < (-2.6f) &&
            tp.y > (-7.7f) && tp.y < (-6.3f))
        {
            // Left box: switches the bottom UI with argument 1.
            stageMgrScript.SwitchBottomUI(true, 1);
            return;
        }

        if (tp.x < (4.2f) && tp.x > (2.6f) &&
            tp.y > (-7.7f) && tp.y < (-6.3f))
        {
            // Right box: a zero from CanUseGoldenAim opens the golden-aim shop popup, and any
            // other value toggles golden aim.
            if (stageMgrScript.CanUseGoldenAim() == 0)
            {
                stageMgrScript.PopupShopGoldenAim(true);
            }
            else
            {
                stageMgrScript.ToggleUseGoldenAim();
            }
            return;
        }
    }
}
