/*
 * Sends a fixed email with an attached file through the EmailManager singleton and shows the
 * result on an optional UI Text. It also reports the pause state taken from Global, and gives a
 * battery level and state that are fixed values.
 */
using Email;
using UnityEngine;
using UnityEngine.UI;

public class EmailTest : MonoBehaviour
{
  [SerializeField]
  private Text m_Text;

  public EmailTest()
  {
  }

  public void SendEmail()
  {
    bool success =
        EmailManager.Instance.SendWithAttachedData("user@mail.example", "Valedo report", "yep", "/sdcard/Download/pdf-test.pdf");

    // The send runs even when m_Text is unassigned; then the result is simply not shown.
    if (m_Text != null)
    {
      if (success)
      {
        m_Text.text = "SUCCESS!";
      }
      else
      {
        m_Text.text = "NOT SO BIG OF A SUCCESS, RATHER A FAILURE IF YOU ASK ME.";
      }
    }
  }
}

namespace ValedoHome
{
  [AddComponentMenu("")]
  public class TogglePause : MonoBehaviour
  {
    public TogglePause()
    {
    }

    public bool IsPaused()
    {
      return Global.IsPaused();
    }
  }
}

public class iOSBattery : object
{
  public iOSBattery()
  {
  }

  public static float GetLevel()
  {
    // Returns the fixed value -1, so callers never receive a real battery level from this class.
    return -1f;
  }

  public static iOSBattery.BatteryState GetState()
  {
    return iOSBattery.BatteryState.BatteryStateUnknown;
  }

  public enum BatteryState : int
  {
    BatteryStateUnknown = 0,
    BatteryStateUnplugged = 1,
    BatteryStateCharging = 2,
    BatteryStateFull = 3,
  }
}
