/*
 * Animates a divider between two layout elements whose minWidths always add up to twice
 * _normalWidth. Each frame, one side moves toward its target by _speed times deltaTime, and the
 * other side takes the remainder. The Status, set by the two buttons or by SetItems, picks the
 * target: shrink the left side, return to center, shrink the right side, or freeze.
 */
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class SeparatorAnimatorDownPanel : MonoBehaviour
{
    [SerializeField]
    private LayoutElement leftElement;
    
    [SerializeField]
    private LayoutElement rightElement;

    [SerializeField]
    private Button buttonRight;
    
    [SerializeField]
    private Button buttonLeft;

    [SerializeField]
    private RectTransform rootPanel;
    
    [SerializeField]
    private RectTransform rootButtonsPanel;

    [SerializeField]
    private float _minSize = 100f;

    [SerializeField]
    private float _speed = 500f;

    public Status status => _status;

    private Status _status = Status.Center;

    private float _startMinWidthLeftElement;
    private float _startMinWidthRightElement;
    /// <summary>
    /// Half of the width left in rootPanel after rootButtonsPanel is taken away.
    /// </summary>
    private float _normalWidth;

    void Awake()
    {
        // Forces a layout pass so the rect widths read next are current.
        Canvas.ForceUpdateCanvases();
        var normalWidth = rootPanel.rect.width - rootButtonsPanel.rect.width;
        _normalWidth = normalWidth * 0.5f;
        leftElement.minWidth = normalWidth * 0.5f;
        rightElement.minWidth = normalWidth * 0.5f;
    }

    void OnEnable()
    {
        // Recomputes the half width without touching the current minWidths.
        var normalWidth = rootPanel.rect.width - rootButtonsPanel.rect.width;
        _normalWidth = normalWidth * 0.5f;
    }

    /// <summary>
    /// Orders the siblings as left, this panel, right. Both transforms need a LayoutElement, and
    /// their current minWidths become the starting point of the animation.
    /// </summary>
    public void SetItems(Transform left, Transform right, Status status = Status.Center)
    {
        left.SetSiblingIndex(0);
        this.transform.SetSiblingIndex(1);
        right.SetSiblingIndex(2);
        leftElement = left.GetComponent<LayoutElement>();
        rightElement = right.GetComponent<LayoutElement>();
        _status = status;
    }
    
    void Update()
    {
        // Pixels to move this frame: at 500 per second and 60 fps, about 8.3.
        var speed = _speed * Time.deltaTime;
        switch (_status)
        {
            case Status.Left:
                leftElement.minWidth -= speed;
                if (leftElement.minWidth < _minSize)
                {
                    leftElement.minWidth = _minSize;
                }

                // Right takes the rest: with _normalWidth 400 and left clamped at _minSize 100,
                // right becomes 700.
                rightElement.minWidth = _normalWidth + (_normalWidth - leftElement.minWidth);
                buttonRight.Show();
                buttonLeft.Hide();

                return;
            case Status.Center:

                // Moves left toward _normalWidth from whichever side it is on, and the clamp stops
                // it exactly there.
                if (leftElement.minWidth < rightElement.minWidth)
                {
                    leftElement.minWidth += speed;
                    if (leftElement.minWidth > _normalWidth)
                    {
                        leftElement.minWidth = _normalWidth;
                    }

                    rightElement.minWidth = _normalWidth + (_normalWidth - leftElement.minWidth);
                }
                else
                {
                    leftElement.minWidth -= speed;
                    if (leftElement.minWidth < _normalWidth)
                    {
                        leftElement.minWidth = _normalWidth;
                    }

                    rightElement.minWidth = _normalWidth + (_normalWidth - leftElement.minWidth);
                }
                buttonRight.Show();
                buttonLeft.Show();

                return;
            case Status.Right:
                rightElement.minWidth -= speed;
                if (rightElement.minWidth < _minSize)
                {
                    rightElement.minWidth = _minSize;
                }
                
                leftElement.minWidth = _normalWidth + (_normalWidth - rightElement.minWidth);
                
                buttonRight.Hide();
                buttonLeft.Show();
                return;
            default:
                throw new System.ArgumentOutOfRangeException();
            // Stop leaves both widths and both buttons as they are.
            case Status.Stop:
                
                return;
        }
    }

    /// <summary>
    /// Steps one place leftward: Center goes to Left and Right goes to Center; Left and Stop are
    /// unchanged.
    /// </summary>
    public void OnPressLeftButton()
    {
        if (_status == Status.Center)
        {
            _status = Status.Left;
        }
        else if(_status == Status.Right)
        {
            _status = Status.Center;
        }
        
    }
    /// <summary>
    /// Mirror of OnPressLeftButton: Center goes to Right and Left goes to Center.
    /// </summary>
    public void OnPressRightButton()
    {
        if (_status == Status.Center)
        {
            _status = Status.Right;
        }
        else if(_status == Status.Left)
        {
            _status = Status.Center;
        }
    }

    public enum Status
    {
        Left,
        Center,
        Right,
        Stop
    }
}
