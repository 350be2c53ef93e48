/*
 * Shows one item as a tile with an icon, title, description, favorite toggle, delete button and
 * selection highlight. The Init overloads bind the tile's own Button, the favorite Toggle and the
 * delete Button to caller callbacks, removing old listeners first so a reused tile fires only the
 * latest ones. The collection overload derives the description from the fabric type and the
 * favorite state from the session's favorites, then delegates to the general Init. The icon's
 * first sprite is kept so SetDefaultImage can restore it, and PreInit shows a placeholder until
 * Init supplies an image.
 */
using System;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using FrontShadow;
using Session;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Extensions = PelraTro.SelteVelCore.Common.Lib.Extensions.Extensions;

public class UIItemTile : MonoBehaviour
{
    [SerializeField]
    protected Button            _buttonDelete;
    [SerializeField]
    protected Text              _descText;
    [SerializeField]
    protected TextMeshProUGUI   _descTextUgui;
    [SerializeField]
    protected UIExtraLines      _extraLines;
    [SerializeField]
    protected Toggle            _favButton;
    [SerializeField]
    protected Image             _itemIcon;
    [SerializeField]
    public    Text              _titleText;
    [SerializeField]
    protected TextMeshProUGUI   _titleTextFix;
    [SerializeField]
    protected GameObject        _selector;
    [SerializeField]
    protected UiTextShow        _toRequsetText;
    [SerializeField]
    protected UiTextShow        _toCategory;
    [SerializeField]
    protected UiFrontShadow     _uiFrontShadow;

    private   Button            _tileButton;

    /// <summary>
    /// When set, SetTitleText upper-cases the title for both text fields; SetDownloadImageAndText
    /// and PreInit write it unchanged.
    /// </summary>
    public bool                 IsTitleToUpper;
    /// <summary>
    /// Init makes the tile button interactable only while Tab is null; UIPageView registers this
    /// Tab with its item selector.
    /// </summary>
    public UITab                Tab;
    public object               Context;
    /// <summary>
    /// Captured from the icon during the first Init only, so later Init calls that replace the icon
    /// keep the original for SetDefaultImage.
    /// </summary>
    private Sprite              _defaultSprite;

    /// <summary>
    /// True only when every fabric in the list is a favorite in the current project; an empty list
    /// yields true, since All over no elements is true.
    /// </summary>
    private static readonly Func<System.Collections.Generic.List<FabricEntry>, bool> IsFavouriteCollection =
        (fabrics) => fabrics.All(x => SessionInfo.FavoriteFabrics.ContainsProductId(SessionInfo.CurrentProjectId, x.id));
    public void SwitchFrontShadow(bool isEnable)
    {
        if (_uiFrontShadow)
        {
            _uiFrontShadow.gameObject.SetActive(isEnable);
        }
    }
    public void Select(bool isSelect)
    {
        if (_selector != null)
        {
            _selector.gameObject.SetActive(isSelect);
        }
    }
    /// <summary>
    /// Only turns the favorite and delete buttons on and never hides them; the click listener
    /// replaces any earlier one and passes this tile to buttonAction.
    /// </summary>
    public void SetActionHandler(SofaTileItemActionHandler actionHandler)
    {
        if (actionHandler.enableFavorite &&
            _favButton != null)
        {
            _favButton.gameObject.SetActive(true);
        }

        if (actionHandler.displayDeleteButton &&
            _buttonDelete != null)
        {
            _buttonDelete.gameObject.SetActive(true);
        }

        if (actionHandler.buttonAction != null)
        {
            if (_tileButton == null)
                _tileButton = GetComponent<Button>();

            _tileButton.onClick.RemoveAllListeners();
            _tileButton.onClick.AddListener(
                () =>
                {
                    actionHandler?.buttonAction?.Invoke(this);
                });
        }
    }
    
    /// <summary>
    /// The title is set as given, without IsTitleToUpper, and the favorite toggle is cleared
    /// without calling its listeners.
    /// </summary>
    public void SetDownloadImageAndText(Sprite image, string text)
    {
        if (image != null
            && _itemIcon != null)
        {
            _itemIcon.sprite = image;
        }

        if (_titleText != null
            && text != null)
        {
            _titleText.text = text;
        }
        if (_favButton)
        {
            _favButton.SetIsOnWithoutNotify(false);
        }
    }

    private void SetTitleText(string titleText)
    {
        if (_titleText != null
            && titleText != null)
        {
            _titleText.text = IsTitleToUpper ? titleText.ToUpper() : titleText;
        }

        if (_titleTextFix != null
            && titleText != null)
        {
            _titleTextFix.text = IsTitleToUpper ? titleText.ToUpper() : titleText;
        }
    }

    public void SetIsShowDeleteButton(bool isShow)
    {
        if (_buttonDelete)
        {
            _buttonDelete.gameObject.SetActive(isShow);
        }
    }

    public void ShowToRequestText(string text)
    {
        _toRequsetText.SetValue(text);
        _toRequsetText.Show();
    }
    public void ShowToCategoryText(string text)
    {
        _toCategory.SetValue(text);
        _toCategory.Show();
    }
    public virtual void Init(
        string                       titleText,
        string                       descriptionText,
        Sprite                       smallImage,
        Action<UIItemTile> buttonAction = null,
        UnityEngine.Events.UnityAction<bool> favoriteAction = null,
        bool                         enableFavorite = false,
        UnityEngine.Events.UnityAction<bool> deleteAction   = null,
        bool displayDeleteButton = false)
    {
        // These two are not null-checked here or in ShowToRequestText and ShowToCategoryText, so
        // both must be assigned on the prefab.
        _toRequsetText.Hide();
        _toCategory.Hide();

        Select(false);
        
        // The click handler is bound only when an icon exists.
        if (buttonAction != null 
            && _itemIcon != null)
        {
            if (_tileButton == null)
                _tileButton = GetComponent<Button>();

            _tileButton.onClick.RemoveAllListeners();
            _tileButton.onClick.AddListener(() => buttonAction.Invoke(this));

            if (Tab == null)
            {
                _tileButton.interactable = true;
            }
        }
        
        if(_defaultSprite == null && _itemIcon != null)
            _defaultSprite = _itemIcon.sprite;

        // Sprites whose texture rect is 10 pixels wide or less are ignored, so the icon keeps its
        // current sprite; a width of 8, for example, changes nothing.
        if (smallImage != null && _itemIcon != null)
            if(smallImage.textureRect.width > 10)
            {
                _itemIcon.sprite = smallImage;
            }

        // descriptionText must not be null when either description field is assigned, because
        // Replace is called on it; "A_B" is shown as "A B".
        if (_descText != null)
            _descText.text = descriptionText.Replace('_', ' ');
        if (_descTextUgui != null)
            _descTextUgui.text = descriptionText.Replace('_', ' ');

        SetTitleText(titleText);

        if (_favButton != null)
        {
            if (favoriteAction != null)
            {
                _favButton.onValueChanged.RemoveAllListeners();
                _favButton.onValueChanged.AddListener(favoriteAction);
            }
            // Sets the state silently, so favoriteAction is not called for the initial value.
            _favButton.SetIsOnWithoutNotify(enableFavorite);
        }

        // The button is enabled while its listener is replaced, then hidden, and it ends visible
        // only when displayDeleteButton is true; a click calls deleteAction with true.
        if (_buttonDelete != null)
        {
            _buttonDelete.gameObject.SetActive(true);
            _buttonDelete.onClick.RemoveAllListeners();
            _buttonDelete.onClick.AddListener(
                () =>
                {
                    if (deleteAction != null)
                        deleteAction(true);
                });

            _buttonDelete.gameObject.SetActive(false);

            if (displayDeleteButton)
                _buttonDelete.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The description is the fabric type name, or empty when fabricEntry is null. The favorite
    /// toggle starts on only if all of the collection's fabrics are favorites.
    /// </summary>
    public void Init(
        CollectionEntry collectionEntry,
        FabricEntry fabricEntry,
        Sprite smallImage,
        Action<UIItemTile> buttonAction,
        UnityEngine.Events.UnityAction<bool> favoriteAction = null,
        bool enableFavorite = false,
        UnityEngine.Events.UnityAction<bool> deleteAction = null)
    {
        try
        {
            string descriptionText = "";
            if (fabricEntry != null)
            {
                descriptionText = fabricEntry.type.ToString();
            }

            // Null and false are passed for deletion, so the general Init leaves the delete button
            // hidden; deleteAction is bound below instead.
            Init(
                collectionEntry.name,
                descriptionText,
                smallImage,
                buttonAction,
                favoriteAction,
                IsFavouriteCollection(collectionEntry.Fabrics),
                null,
                false);

            _extraLines.SetLinesTags(collectionEntry.ContainedTags.ToArray());

            // After deleteAction is bound the button stays hidden until SetIsShowDeleteButton or
            // SetActionHandler shows it.
            if (_buttonDelete != null)
            {
                _buttonDelete.gameObject.SetActive(true);
                _buttonDelete.onClick.RemoveAllListeners();
                _buttonDelete.onClick.AddListener(
                    () =>
                    {
                        if (deleteAction != null)
                            deleteAction(true);
                    });

                _buttonDelete.gameObject.SetActive(false);
            }   
        }
        catch (Exception e)
        {
            // A failure, such as a null collectionEntry or an unassigned _extraLines, is logged
            // instead of thrown, which can leave the tile partly set up.
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Shows the title unchanged and the shared fabric placeholder icon until the image has loaded
    /// and Init runs.
    /// </summary>
    public void PreInit(string titleText)
    {
        if (_titleText != null)
        {
            _titleText.text = titleText;
        }

        if (_itemIcon != null)
        {
            _itemIcon.sprite = DatabaseUI.Instance.fabricPlaceholder;
        }
    }
    public void SwitchFavorite(bool isOn)
    {
        if (_favButton != null)
        {
            _favButton.SetIsOnWithoutNotify(isOn);
        }
    }
    public void SetDefaultImage()
    {
        // _itemIcon is not checked here, but _defaultSprite is only set when _itemIcon existed.
        if (_defaultSprite != null)
        {
            _itemIcon.sprite = _defaultSprite;
        }
    }
    /// <summary>
    /// Applies the same width filter as Init, so sprites 10 pixels wide or narrower leave the icon
    /// unchanged.
    /// </summary>
    public void SetSmallImage(Sprite tileSprite)
    {
        if (tileSprite != null
            && _itemIcon != null)
        {
            if(tileSprite.textureRect.width > 10)
            {
                _itemIcon.sprite = tileSprite;
            }
        }
    }
    public void SetIsShowButtonFavorites(bool isShow)
    {
        if (_favButton != null)
        {
            _favButton.gameObject.SetActive(isShow);
        }
    }
}
