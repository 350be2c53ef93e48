/*
 * Places a popup at the mouse, converting screen pixels into this canvas's units. The text is
 * written into both a left and a right variant, and only one variant is shown, chosen by which
 * half of the screen the cursor is in.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopupWindow : UIAbstractWindow

{
    [SerializeField] private GameObject PopupPanel;
    [SerializeField] private Text TextPopupLeft;
    [SerializeField] private Text TextPopupRight;

    public override int displayOrderPriority => 400;


    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        HidePopup();
    }

    public void ShowPopup(string text)
    {
        // Scale from pixels to rect units; a rect 1920 wide on a 960-pixel screen gives 2, so
        // mouse x 480 becomes 960.
        var div = GetComponent<RectTransform>().rect.width / Screen.width;
        PopupPanel.SetActive(true);

        PopupPanel.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(Input.mousePosition.x * div, Input.mousePosition.y * div);

        // A cursor in the right half shows the left variant; otherwise the right variant is shown.
        if (Input.mousePosition.x > Screen.width / 2)
        {
            TextPopupLeft.transform.parent.gameObject.SetActive(true);
            TextPopupRight.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            TextPopupLeft.transform.parent.gameObject.SetActive(false);
            TextPopupRight.transform.parent.gameObject.SetActive(true);
        }


        TextPopupLeft.text = text;
        TextPopupRight.text = text;
    }

    public void HidePopup()
    {
        PopupPanel.SetActive(false);
    }
}
