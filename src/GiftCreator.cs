using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.DynamicLinks;

// Control flow:
//   Init() -> OnChangeBoxColor() -> OnChangeBoxColorNext() -> OnChangeRibbonColor() -> OnChangeRibbonColorNext()

// Controller for GiftCreatePanel
public class GiftCreator : MonoBehaviour {
  Slimer slimer;
  GameObject MainPanel;

  [NonSerialized]
  public Color boxColor;
  [NonSerialized]
  public Color ribbonColor;

  public Color defaultBoxColor;
  public Color defaultRibbonColor;
  bool isActive;


  void Awake() {
    Transform canvasTrans = GameObject.Find("Canvas").transform;
    MainPanel = GameUtils.FindDeepChild(canvasTrans, "GiftCreatePanel").gameObject;
    MainPanel.SetActive(false);
    slimer = GetComponent<Slimer>();
  }


  void Start() {
    slimer.RegisterActivityFinalization(OnFinalize);
  }


  // Internal


  // The Gift option in the options menu is only shown if this returns true
  public bool IsGiftAvailable() {
    // If we are debugging in the editor, enable gift option if the left control key is held.  Useful for testing.
    if (Application.isEditor && Input.GetKey(KeyCode.LeftControl)) {
      return slimer.uiElement.isLocal && slimer.uiElement.isUser;
    }

    // Otherwise we are on a production build so never show the gift option
    return false;
  }


  // Start the flow
  public void Init() {
    if (!IsGiftAvailable()) {
      throw new ArgumentException("Slime is not gift compatible. isLocal=" + slimer.uiElement.isLocal + ", isUser=" + slimer.uiElement.isUser);
    }

    // Set before the panel opens so OnFinalize, whether from cancel, link failure or activity
    // finalization, knows there is state to revert.
    isActive = true;

    slimer.DisableMainUI();
    MainPanel.SetActive(true);

    GameUtils.FindDeepChild(MainPanel, "SlimeImage").GetComponent<RawImage>().texture = slimer.GetSlimeIconTexture();

    GameUtils.FindDeepChild(MainPanel, "BoxColorPanel").SetActive(true);
    GameUtils.FindDeepChild(MainPanel, "RibbonColorPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "GiftSharePanel").SetActive(false);

    // Both Next buttons stay disabled until a colour is picked, so boxColor and ribbonColor are
    // set before the link is built.
    GameUtils.FindDeepChild(MainPanel, "BoxColorNextButton").GetComponent<Button>().interactable = false;
    GameUtils.FindDeepChild(MainPanel, "RibbonColorNextButton").GetComponent<Button>().interactable = false;

    GameUtils.FindDeepChild(MainPanel, "BoxImageTop").GetComponent<Image>().color = defaultBoxColor;
    GameUtils.FindDeepChild(MainPanel, "BoxImageBottom").GetComponent<Image>().color = defaultBoxColor;
    GameUtils.FindDeepChild(MainPanel, "RibbonImageTop").GetComponent<Image>().color = defaultRibbonColor;
    GameUtils.FindDeepChild(MainPanel, "RibbonImageBottom").GetComponent<Image>().color = defaultRibbonColor;

    Slimer.AnalyticsEvent("GiftCreateInit", new Dictionary<string, object>());
  }


  // Called from the UI when the user chooses box color
  public void OnChangeBoxColor(Image image) {
    // The swatch's alpha is forced to 1 so a see-through button image still yields an opaque
    // wrapping colour.
    boxColor = image.color;
    boxColor.a = 1.0f;

    StartCoroutine(ChangeColorCR(boxColor, "BoxImage"));

    GameUtils.FindDeepChild(MainPanel, "BoxColorNextButton").GetComponent<Button>().interactable = true;
  }


  // Called from the UI when the user hits next on the box color panel
  public void OnChangeBoxColorNext() {
    GameUtils.FindDeepChild(MainPanel, "BoxColorPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "RibbonColorPanel").SetActive(true);
  }


  // Called from the UI when the user chooses ribbon color
  public void OnChangeRibbonColor(Image image) {
    ribbonColor = image.color;
    ribbonColor.a = 1.0f;

    StartCoroutine(ChangeColorCR(ribbonColor, "RibbonImage"));

    GameUtils.FindDeepChild(MainPanel, "RibbonColorNextButton").GetComponent<Button>().interactable = true;
  }


  IEnumerator ChangeColorCR(Color color, string ImageNamePrefix) {
    Image topImg = GameUtils.FindDeepChild(MainPanel, ImageNamePrefix + "Top").GetComponent<Image>();
    Image bottomImg = GameUtils.FindDeepChild(MainPanel, ImageNamePrefix + "Bottom").GetComponent<Image>();

    Color startColor = topImg.color;
    // Skipping an unchanged colour avoids a lerp from a colour to itself and the extra frames it
    // would cost.
    if (startColor == color) {
      yield break;
    }
    var startTime = Time.time;
    var duration = 0.35f;

    // A do-while runs at least one step even if the frame time already passes duration; the
    // assignments after the loop then snap both halves to the exact target, since the last lerp
    // factor may stop short of 1.
    do {
      var c = Color.Lerp(startColor, color, (Time.time - startTime) / duration);
      topImg.color = c;
      bottomImg.color = c;
      yield return null;
    } while (Time.time < startTime + duration);

    topImg.color = color;
    bottomImg.color = color;
  }


  // Called from the UI when the user hits next on the ribbon color panel
  public void OnChangeRibbonColorNext() {
    GameUtils.FindDeepChild(MainPanel, "RibbonColorPanel").SetActive(false);

    CreateGiftDynamicLink();
  }


  // Called from the UI when the user cancels the flow
  public void OnCancel() {
    OnFinalize();
  }


  /// <summary>
  /// Returns false when the flow is not running, so a repeated cancel or finalization does not
  /// revert the slimer state twice.
  /// </summary>
  bool OnFinalize() {
    if (!isActive) {
      return false;
    }

    isActive = false;

    MainPanel.SetActive(false);
    slimer.RevertToPreviousState();
    return true;
  }


  public string CreateLongGiftLink() {
    var slimeData = SlimeStorage.GetBase64CompressedSlimeData(slimer.slimeName);

    // The link carries the current data version, the label, an empty message, the two colours as
    // six-digit RGB hex without '#', and the compressed slime data. Each value is escaped so '+',
    // '/' and '=' in the Base64 data survive the query string.
    return "http://ixtetec.com/slime?v=" + SlimeStorage.VerToStr(SlimeStorage.currentVersion) +
                   "&t=gift&l=" + Uri.EscapeDataString(slimer.displayLabel) +
                   "&m=" + Uri.EscapeDataString(string.Empty) +
                   "&cb=" + Uri.EscapeDataString(ColorUtility.ToHtmlStringRGB(boxColor)) +
                   "&cr=" + Uri.EscapeDataString(ColorUtility.ToHtmlStringRGB(ribbonColor)) +
                   "&d=" + Uri.EscapeDataString(slimeData);
  }


  void CreateGiftDynamicLink() {
    var longLink = CreateLongGiftLink();

    var components = new DynamicLinkComponents(new Uri(longLink), "ixtetec.page.link") {
        IOSParameters = new IOSParameters("com.ixtetec.slime") { MinimumVersion = "2.30" },
        AndroidParameters = new AndroidParameters("com.ixtetec.slime") { MinimumVersion = 230 },
        SocialMetaTagParameters = new SocialMetaTagParameters {
          Title = "Super Slime Simulator",
          Description = "Click here to see my slime gift!",
          ImageUrl = new Uri("http://ixtetec.com/slime/logo2.png"),
        }
    };
    Debug.Log(">>>>>>>>>>>>> final: " + components.LongDynamicLink.AbsoluteUri.Length + " > " + components.LongDynamicLink);

    var option = new DynamicLinkOptions() { PathLength = DynamicLinkPathLength.Short };

    slimer.BusyPanelShow();
    // The task completes off Unity's main thread, so the continuation, which makes UI calls, is
    // scheduled back onto it.
    DynamicLinks.GetShortLinkAsync(components, option).ContinueWith(task => {
      slimer.BusyPanelHide();
      // A cancelled request ends the flow quietly; only a fault shows the user a notification.
      if (task.IsCanceled) {
        Debug.LogError("GetShortLinkAsync was canceled.");
        OnFinalize();
        return;
      }

      if (task.IsFaulted) {
        Debug.LogError("GetShortLinkAsync encountered an error: " + task.Exception);
        slimer.ShowNotification("Unable to send gift. Please try again later.");
        OnFinalize();
        return;
      }

      // Short Link
      ShortDynamicLink link = task.Result;
      Debug.LogFormat("Generated short link {0}", link.Url);

      // The share text gets a lead-in only on Android, while the bare URL is passed separately as
      // the link itself.
      var shareUrlString = link.Url.OriginalString;
      if (Application.platform == RuntimePlatform.Android) {
        shareUrlString = "Click here to recieve my gift: " + shareUrlString;
      }
      slimer.InitShare(string.Empty, "ShareGift", link.Url.OriginalString, shareUrlString);
      GameUtils.FindDeepChild(MainPanel, "GiftSharePanel").SetActive(true);

      var warnings = new List<string>(link.Warnings);
      if (warnings.Count > 0) {
        Debug.LogWarning("Received warnings from GetShortLinkAsync: " + GameUtils.StringifyList(warnings));
      }
    }, TaskScheduler.FromCurrentSynchronizationContext());
  }
}
