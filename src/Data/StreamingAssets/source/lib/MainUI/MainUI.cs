/*
 * Gives MainUI lazily built UI resources and factories for UI elements. Almost every getter checks
 * a cached field, builds the object on first access and returns the cache after that. Prefab,
 * sprite, material, font, sound, HUD-helper and zoom-lens objects are all made this way. The
 * factory methods style one hidden template the first time they run and then return a fresh
 * Instantiate copy of it on every call. Sprite getters read textures from the static mainUI
 * instance's rimageTextures, so mainUI must be assigned and its textures loaded before any sprite
 * is first requested. Static fields are shared by every MainUI instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Mech3DotNet;

public partial class MainUI : MonoBehaviour {
  /// <summary>
  /// Prefabs indexed by casting a P_PREFABS member to int, so the order of this array must match
  /// the order of that enum.
  /// </summary>
  public GameObject[] prefabs;
  /// <summary>
  /// Holds the loading-logo object once it is created; stays null until loadingLogos is first read.
  /// </summary>
  GameObject _loadingLogos;
  public GameObject loadingLogos {
    get {
      if(_loadingLogos == null) {
        // Unity's overloaded null check also counts a destroyed object as null, so a new copy is
        // instantiated if the earlier one was destroyed.
        _loadingLogos = Instantiate(prefabs[(int)P_PREFABS.uiLoading]);
        // Passing false keeps the prefab's local position, rotation and scale under this transform
        // instead of keeping its world placement.
        _loadingLogos.transform.SetParent(this.transform, false);
      }
      return _loadingLogos;
    }
  }
  /// <summary>
  /// Holds the object built from the uiNIOS prefab; it is created and parented the same way as
  /// loadingLogos.
  /// </summary>
  GameObject _NIOS;
  public GameObject NIOS {
    get {
      if(_NIOS == null) {
        _NIOS = Instantiate(prefabs[(int)P_PREFABS.uiNIOS]);
        _NIOS.transform.SetParent(transform, false);
      }
      return _NIOS;
    }
  }
  CanvasScaler _scalerComponent;
  /// <summary>
  /// Set after the first lookup so GetComponent runs only once. If the object has no CanvasScaler,
  /// later reads return null without searching again.
  /// </summary>
  bool _scalerComponentFetch;
  public CanvasScaler scalerComponent {
    get {
      // Both conditions must hold. A component that was found is reused, and a lookup that failed
      // is not repeated.
      if(_scalerComponent == null && !_scalerComponentFetch) {
        _scalerComponent = gameObject.GetComponent<CanvasScaler>();
        _scalerComponentFetch = true;
      }
      return _scalerComponent;
    }
  }
  /// <summary>
  /// Screen height in canvas units. It falls back to raw pixels when no mainUI exists or the scaler
  /// is not set to ScaleWithScreenSize.
  /// </summary>
  internal static float uiHeight {
    get {
      if(mainUI != null)
        if(mainUI.scalerComponent.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
          return Screen.height / mainUI.transform.localScale.y;
      return Screen.height;
    }
  }
  /// <summary>
  /// Canvas width used for layout. In ScaleWithScreenSize mode it is the scaler's reference width
  /// rather than a value measured from the screen.
  /// </summary>
  internal static float uiWidth {
    get {
      if(mainUI != null)
        if(mainUI.scalerComponent.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
          return mainUI.scalerComponent.referenceResolution.x;
      return Screen.width;
    }
  }

  GUISkin default2DSkin;

  /// <summary>
  /// Backing fields for the lazy sprite getters further down. Each stays null until its getter
  /// first builds a sprite from rimageTextures.
  /// </summary>
  Sprite _sprite_progressFilled;
  Sprite _sprite_progress;

  Sprite _sprite_Mechlab_AcceptGreen;
  Sprite _sprite_Mechlab_AcceptRed;

  Sprite _lab_arrow_left;        
  Sprite _lab_arrow_right;        
  Sprite _lab_arrow_left_red;        
  Sprite _lab_arrow_right_red;        
  
  Sprite _sprite_Mechlab_Groups_green;
  Sprite _sprite_Mechlab_Groups_red;

  Sprite _sprite_Mechlab_mainEdit_green;

  Sprite _sprite_Mechlab_mainEdit_red;
  Sprite _sprite_Mechlab_overview_green;
  Sprite _sprite_Mechlab_overview_red;
  Sprite _sprite_Mechlab_glow;
  Sprite _sprite_HUD_waypointCenter;

  Sprite _sprite_HUD_enArrowDown;
  Sprite _sprite_HUD_enArrowUp;
  Sprite _sprite_HUD_enArrowLeft;
  Sprite _sprite_HUD_enArrowRight;

  Sprite _sprite_HUD_allyArrowDown;
  Sprite _sprite_HUD_allyArrowUp;
  Sprite _sprite_HUD_allyArrowLeft;
  Sprite _sprite_HUD_allyArrowRight;
  Sprite _sprite_HUD_reticleBlue;
  Sprite _sprite_HUD_reticleGreen;
  Sprite _sprite_HUD_reticleYellow;
  Sprite _sprite_HUD_reticleRed;
  Sprite _sprite_UI_cursorOrange;
  Sprite _sprite_hud_weapon_chain;
  Sprite _sprite_lab_togglel_green;
  Sprite _sprite_lab_toggler_green;

  Sprite _sprite_arrowdnmp_normal;

  Sprite _dropDownGraphic1;
  Sprite _dropDownGraphic2;
  Sprite _dropDownGraphic3;
  Sprite _sprite_MainUIButton;
  Sprite _main_line1;
  
  Sprite _hud_compass;
  Sprite _hud_compassMask;
  
  /// <summary>
  /// Backing fields for the material getters. Each material is created once from a shader found by
  /// name.
  /// </summary>
  Material _radarMat;
  Material _radarMaskMat;
  Material _targetingTriangleMat;
  
  /// <summary>
  /// Static, so the placeholder texture is shared by all instances.
  /// </summary>
  static Texture2D _bogus;
  
  public float timer = 0;
  ZSound takeOff;
  
  /// <summary>
  /// Starts at Splash and is read and written only through the stage property.
  /// </summary>
  Stage _stage = Stage.Splash;
  
  
  /// <summary>
  /// Each member's value is the index into prefabs that its prefab is read from. Counting up from
  /// the explicit dropdown = 10 gives uiLoading 18 (read by loadingLogos) and uiNIOS 29 (read by
  /// NIOS). Inserting a member after dropdown shifts the index of every later member, so the
  /// inspector array must be changed to match.
  /// </summary>
  public enum P_PREFABS {
    uiButton,
    label_txt,
    t_txt,
    toggle,
    toggle_label,
    progressSlider,
    FontObj,
    FontObj_generic,
    inputfield,
    saveEditField,
    weapons_toggle,
    dropdown = 10,                    //10
    listPanel,
    skinnedWindow,
    scrollView,
    uiMessageBox,
    uiPopupMessage,                   //15
    Panel_fill_wind,
    hii_uiCanvas_left,
    uiLoading,
    uiLoadingPopup,
    textbox,                          //20
    animatedGlow,
    ui3dMech,
    weaponsRack,
    weaponsRackHolder,
    weaponRackCycleLeft,              //25
    weaponRackCycleRight,
    EquipRack,
    HTALObj,
    uiNIOS,
    optionsMenu,                      //30
    craneCam,
    healbar,
    mldMapModel
  }
  
  MessageBox mBox;
  
  /// <summary>
  /// Textures keyed by name. Every sprite getter in this file looks its key up here through mainUI,
  /// so a key must be present before its sprite is first built.
  /// </summary>
  public Dictionary<string, ZTexture> rimageTextures = new Dictionary<string, ZTexture>();
  public Dictionary<string, ZTexture> rimageTexturesPM = new Dictionary<string, ZTexture>();
  
  
  /// <summary>
  /// Static handle used by uiHeight, uiWidth and all sprite getters. Those getters read textures
  /// from this instance, even when they are called on another MainUI.
  /// </summary>
  public static MainUI mainUI;
  public Canvas gameCanvas;

  public Image HUD;
  public Image rGUI;
  public MainUI.WeaponRackUI weaponsRack;
  public MainUI.EquipmentRackUI equipmentRack;
  public MainUI.RadarUI radarUI;
  public MainUI.CompassUI compassUI;
  ReticleZoom _retZoom;
  public MainUI.Reticle reticle;
  public HTALPanel htalPlayer;
  public HTALPanel htalOther;
  public MainUI.TargetingTriangle _targeting;
  MainUI.HeatBar _heatBar;
  public Material defaultMaterial;
  public RawImage disclaimerSplash;
  public Image swipe;
  Image loadingBar1;
  Image loadingBar1Parent;
  public RawImage commonBG;
  public RawImage bannerBG;
  internal RectTransform page_Main;
  internal RectTransform page_MultiplayerSetup;
  public HDock HUDdock;
  public Image cursorUI;
  Coroutine areaListRefresh_rutine;
  Material swipeMat;
  int mat_swipeOpen;
  int mat_swipeClose;
  int mat_swipeLetterOpen;
  int mat_swipeColor;
  bool console;
  Coroutine consoleUp_rutine;
  Image consoleScreen;
  InputField consoleLog;
  InputField consoleInput;
  float consoleTransition;
  Vector2 GUIscrollPos;
  internal Image satMapScreen;
  internal OptionsMenu optionsMenu;
  Image mpBGBanner;
  Image iaOccluder;
  internal MainUI.ZFont stdGreenFont;
  internal MainUI.ZFont stdGrayFont;
  internal MainUI.ZFont stdYellowFont;
  internal MainUI.ZFont stdRedFont;
  Coroutine consoleDown_rutine;
  internal CapturePanel capturePanel;
  internal HighlightScreenUI highLightScreen;
  
  
  
  #region Fonts
  Dictionary<string, ZFont> _fonts;
  #endregion
  
  
  #region USER INTERFACE PROPERTIES
  static AudioSource _UIaudio;
  /// <summary>
  /// Static source created on first use and shared by every MainUI.
  /// </summary>
  public static AudioSource UIaudio {
    get {
      if (_UIaudio == null) {
        // Added to the main camera's GameObject. If that object is destroyed, the Unity null check
        // lets the next read add a new source to whatever camera is then Camera.main.
        _UIaudio = Camera.main.gameObject.AddComponent<AudioSource>();
        // Bypassing effects, turning off doppler and setting spatialBlend to 0 make the source
        // play fully 2D, so UI sounds don't change with camera position or motion.
        _UIaudio.bypassEffects = true;
        _UIaudio.dopplerLevel = 0;
        _UIaudio.spatialBlend = 0;
      }
      return _UIaudio;
    }
  }
#endregion

#region AUDIO
  public AudioClip[] internalAudio;
  
  /// <summary>
  /// The static sound getters below each cache one ZSound loaded by clip name and set path. A null
  /// result is not stored, so the load is tried again on the next read.
  /// </summary>
  static ZSound _mechlab_move;
  public static ZSound mechlab_move {
    get {
      if (_mechlab_move == null) {
        _mechlab_move = Mech.QuickSoundLoad("mechlab_move", "SETS/MECHLAB");
      }
      return _mechlab_move;
    }
  }
  static ZSound _mechlab_select;
  public static ZSound mechlab_select {
    get {
      if (_mechlab_select == null) {
        _mechlab_select = Mech.QuickSoundLoad("icon_select", "SETS/MECHLAB");
      }
      return _mechlab_select;
    }
  }
  static ZSound _mechlab_rollover;
  public static ZSound mechlab_rollover {
    get {
      if (_mechlab_rollover == null) {
        _mechlab_rollover = Mech.QuickSoundLoad("icon_rollover", "SETS/MECHLAB");
      }
      return _mechlab_rollover;
    }
  }
  static ZSound _mechlab_error;
  public static ZSound mechlab_error {
    get {
      if(_mechlab_error == null) {
        _mechlab_error = Mech.QuickSoundLoad("mechlab_error", "SETS/MECHLAB");
      }
      return _mechlab_error;
    }
  }
  static ZSound _mechlab_rolloverTick;
  public static ZSound mechlab_rolloverTick {
    get {
      if(_mechlab_rolloverTick == null) {
        _mechlab_rolloverTick = Mech.QuickSoundLoad("mechlab_rollover", "SETS/MECHLAB");
      }
      return _mechlab_rolloverTick;
    }
  }
  static ZSound _mechlab_energy;
  public static ZSound mechlab_energy {
    get {
      if (_mechlab_energy == null) {
        // Unlike the other mechlab sounds, this one and the ballistic sound come from the common
        // set rather than the mechlab set.
        _mechlab_energy = Mech.QuickSoundLoad("energy_recharge", "SETS/common");
      }
      return _mechlab_energy;
    }
  }
  static ZSound _mechlab_ballistic;
  public static ZSound mechlab_ballistic {
    get {
      if (_mechlab_ballistic == null) {
        _mechlab_ballistic = Mech.QuickSoundLoad("ammo_reload", "SETS/common");
      }
      return _mechlab_ballistic;
    }
  }
  
  static ZSound _ui_sfx_button2;
  public static ZSound ui_sfx_button2 {
    get {
      if(_ui_sfx_button2 == null) {
        // The button2 and button6 getters load from the menu set instead of the mechlab set.
        _ui_sfx_button2 = Mech.QuickSoundLoad("menu_rollover", "SETS/MENU");
      
      }
      return _ui_sfx_button2;
    }
  }
  static ZSound _ui_sfx_button6;
  public static ZSound ui_sfx_button6 {
    get {
      if(_ui_sfx_button6 == null) {
        _ui_sfx_button6 = Mech.QuickSoundLoad("menu_select", "SETS/MENU");
      
      }
      return _ui_sfx_button6;
    }
  }
#endregion
  
  /// <summary>
  /// Created on first read of cachedSprites and kept for the life of this MainUI.
  /// </summary>
  MainUI.CachedSprites _cachedSprites;
  public CachedSprites cachedSprites {
    get {
      if(_cachedSprites == null) {
        _cachedSprites = new CachedSprites();
      }
      return _cachedSprites;
    }
  }
  
  /// <summary>
  /// Template slider, styled once and then cloned by every SliderCopy call.
  /// </summary>
  Slider _slider;
  /// <summary>
  /// Builds and styles the template on the first call, then returns a new copy each time. Callers
  /// own the copy and must parent it themselves.
  /// </summary>
  public Slider SliderCopy() {
    if(_slider == null) {
      // The prefab is loaded from Resources and instantiated, so the template itself exists as an
      // object in the scene.
      _slider = ((GameObject)Instantiate(Resources.Load("UIPrefabs/Slider") as GameObject)).GetComponent<Slider>();

      // Child 0 is taken to be the background. It gets the unfilled progress sprite in Sliced mode
      // so it stretches to the slider's width.
      Image sRect = _slider.transform.GetChild(0).gameObject.GetComponent<Image>();
      sRect.sprite = sprite_progressUnfilled;
      sRect.type = Image.Type.Sliced;
      
      // The first child of child 1 is the fill. Filled mode with a horizontal method shows the
      // filled sprite clipped to the slider's value.
      sRect = _slider.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>();
      sRect.sprite = sprite_progressFilled;
      sRect.type = Image.Type.Filled;
      sRect.fillMethod = Image.FillMethod.Horizontal;

      // The first child of child 2 is the handle. Removing its sprite and making it fully
      // transparent hides it while leaving the slider usable.
      sRect = _slider.transform.GetChild(2).GetChild(0).gameObject.GetComponent<Image>();
      sRect.sprite = null;
      sRect.color = Color.clear;
    }
    // Cloning the styled template means the restyling above runs only once, no matter how many
    // sliders are made.
    return ((GameObject)Instantiate(_slider.gameObject)).GetComponent<Slider>();
  }
  
  InputField _inputField1;
  /// <summary>
  /// Same template-then-clone pattern as SliderCopy. The template is renamed so copies carry a
  /// predictable name instead of Unity's "(Clone)" suffix.
  /// </summary>
  public InputField NewInputField() {
    if(_inputField1 == null) {
      _inputField1 = ((GameObject)Instantiate(Resources.Load("UIPrefabs/InputField") as GameObject)).GetComponent<InputField>();
      _inputField1.gameObject.name = "InputField";
    }
    return ((GameObject)Instantiate(_inputField1.gameObject)).GetComponent<InputField>();
  }
  
  Toggle _toggle1;
  /// <summary>
  /// The template comes from the prefabs array rather than Resources, and each call returns a fresh
  /// unparented copy.
  /// </summary>
  public Toggle CreateToggle() {
    if(_toggle1 == null)
      _toggle1 = ((GameObject)Instantiate(prefabs[(int)P_PREFABS.toggle])).GetComponent<Toggle>();
    return ((GameObject)Instantiate(_toggle1.gameObject)).GetComponent<Toggle>();
  }
  
  Toggle _toggle2;
  /// <summary>
  /// Same as CreateToggle, but cloned from the weapons_toggle prefab.
  /// </summary>
  public Toggle CreateWeapGroupToggle() {
    if(_toggle2 == null)
      _toggle2 = ((GameObject)Instantiate(prefabs[(int)P_PREFABS.weapons_toggle])).GetComponent<Toggle>();
    return ((GameObject)Instantiate(_toggle2.gameObject)).GetComponent<Toggle>();
  }
  
  
  Toggle _toggleLabel1;
  /// <summary>
  /// Clones a template made from the toggle_label prefab. The copy is returned as cloned from the
  /// template.
  /// </summary>
  public Toggle CreateLabeledToggle(MainUI.ZFont font, string label) {
    if(_toggleLabel1 == null) {
      _toggleLabel1 = ((GameObject)Instantiate(prefabs[(int)P_PREFABS.toggle_label])).GetComponent<Toggle>();
    }

    Toggle toggleLabel = ((GameObject)Instantiate(_toggleLabel1.gameObject)).GetComponent<Toggle>();
    
    return toggleLabel;
  }
  
  
  Dropdown _dropDown1;
  /// <summary>
  /// On the first call, loads the dropdown prefab and restyles its caption box, popup template,
  /// item toggle, scrollbar, fonts and arrow. Every call then returns a copy of that styled
  /// template. Because the popup template is restyled before cloning, the option lists of every
  /// copy share this look.
  /// </summary>
  public Dropdown DropDownCopy() {
    if(_dropDown1 == null) {
      _dropDown1 = ((GameObject)Instantiate(Resources.Load("UIPrefabs/Dropdown") as GameObject)).GetComponent<Dropdown>();
      
      // The caption box and the popup list background both use dropdown_graphic1.
      _dropDown1.GetComponent<Image>().sprite = sprite_dropDownGraphic1;
            
      Image iTemplate = _dropDown1.template.gameObject.GetComponent<Image>();
      iTemplate.sprite = sprite_dropDownGraphic1;

      // The first child of the scroll view's content is the item template that Dropdown copies for
      // each option, so styling it styles every option row.
      Toggle toggleTemplate = _dropDown1.template.GetComponent<ScrollRect>().content.gameObject.transform.GetChild(0).GetComponent<Toggle>();
      // A new ColorBlock starts with all fields zeroed, so the disabled and selected colors stay
      // fully transparent unless they are set here.
      ColorBlock buttonBlockColors = new ColorBlock();
      buttonBlockColors.normalColor = Color.clear;
      // Green at alpha 62 out of 255, about 24 percent opacity, on hover. Pressed uses alpha 127,
      // about 50 percent; normal stays clear, so idle rows show no tint.
      buttonBlockColors.highlightedColor = new Color32(119,180,125,62);
      // The multiplier must be 1, because the zeroed default of 0 would turn every state color
      // black and transparent.
      buttonBlockColors.pressedColor = new Color32(119,180,125,0x7F);
      buttonBlockColors.colorMultiplier = 1;
      buttonBlockColors.fadeDuration = 0.125f;
      toggleTemplate.colors = buttonBlockColors;
      
      // The checkmark next to the selected option uses the weapon chain sprite.
      toggleTemplate.graphic.gameObject.GetComponent<Image>().sprite = sprite_hud_weapon_chain;
      SetRectSizeFull(toggleTemplate.graphic.gameObject.GetComponent<Image>().rectTransform, 1);

      // The scrollbar handle uses lab_container3 and the track is made transparent, so only the
      // handle shows.
      Scrollbar scrollbar = _dropDown1.template.GetComponent<ScrollRect>().verticalScrollbar;
      scrollbar.handleRect.gameObject.GetComponent<Image>().sprite = mLabContainer3;
      scrollbar.gameObject.GetComponent<Image>().color = Color.clear;

      // The caption takes both its typeface and its color from the main_darkgreen font. Fonts are
      // loaded through the fonts property on the first call.
      _dropDown1.captionText.font = MainUI.ZFont.GetByName(fonts, "main_darkgreen").typeFace;
      _dropDown1.captionText.GetComponent<Text>().color = MainUI.ZFont.GetByName(fonts, "main_darkgreen").color;
      // Item text copies the caption's font and color, so options in the list match the closed
      // caption.
      _dropDown1.itemText.font = _dropDown1.captionText.font;
      _dropDown1.itemText.color = _dropDown1.captionText.color;

      // Child 1 of the dropdown is the arrow image. It gets the arrowdnmp_normal sprite.
      _dropDown1.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = sprite_arrowdnmp_normal;
      SetRectSizeFull(_dropDown1.transform.GetChild(1).gameObject.GetComponent<Image>().rectTransform, 1);

      _dropDown1.gameObject.name = "Dropdown";
    }
    return ((GameObject)Instantiate(_dropDown1.gameObject)).GetComponent<Dropdown>();
  }

  Button _mainUIButton;
  /// <summary>
  /// Template-then-clone factory. The template's background is set to the mainui_button sprite
  /// once, and each call returns a new copy.
  /// </summary>
  public Button UIButtonCopy() {
    if(_mainUIButton == null) {
      _mainUIButton = ((GameObject)Instantiate(prefabs[(int)P_PREFABS.uiButton])).GetComponent<Button>();
      _mainUIButton.GetComponent<Image>().sprite = sprite_MainUIButton;
       
      _mainUIButton.gameObject.name = "MainUIButton";
    }
    return ((GameObject)Instantiate(_mainUIButton.gameObject)).GetComponent<Button>();
  }
  
  ScrollRect _scrollRect;
  /// <summary>
  /// Template-then-clone factory for scroll views. The scroll settings are fixed on the template,
  /// so all copies share them.
  /// </summary>
  public ScrollRect NewScrollRect() {
    if(_scrollRect == null) {
      _scrollRect = ((GameObject)Instantiate(Resources.Load("UIPrefabs/Scroll View") as GameObject)).GetComponent<ScrollRect>();
      
      _scrollRect.gameObject.name = "ScrollView";

      // Linux players use a scroll sensitivity of 800; all other platforms use 20.
      if(Application.platform == RuntimePlatform.LinuxPlayer)
        _scrollRect.scrollSensitivity = 800f;
      else
        _scrollRect.scrollSensitivity = 20f;
    
      // Zero elasticity with Clamped movement stops content at its edges with no bounce. Permanent
      // visibility keeps the scrollbar shown even when the content fits.
      _scrollRect.elasticity = 0f;
      _scrollRect.movementType = ScrollRect.MovementType.Clamped;
      _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
    }
    ScrollRect scroll = ((GameObject)Instantiate(_scrollRect.gameObject)).GetComponent<ScrollRect>();
    
    return scroll;
  }
  
  OptionsMenu _optionsMenu;
  /// <summary>
  /// Template-then-clone factory for options menus. It returns a new OptionsMenu component on each
  /// call.
  /// </summary>
  public OptionsMenu NewOptionsMenu() {
    if(_optionsMenu == null) {
      _optionsMenu = ((GameObject)Instantiate(Resources.Load("UIPrefabs/OptionsMenu") as GameObject)).GetComponent<OptionsMenu>();
      _optionsMenu.gameObject.name = "OptionsMenu";
    }
    OptionsMenu optionsMenu = ((GameObject)Instantiate(_optionsMenu.gameObject)).GetComponent<OptionsMenu>();
    
    return optionsMenu;
  }

  public MainUI.MechLab mechLab;

  /// <summary>
  /// Sprite getters share one recipe. They fetch the texture by key from mainUI.rimageTextures, set
  /// clamp wrapping and build a sprite covering the whole texture with its pivot at the center.
  /// Each sprite uses 100 pixels per unit, no extrusion and a FullRect mesh. The sprite is built
  /// once and cached.
  /// </summary>
  public Sprite sprite_scoreScreen {
    get {
      if(_sprite_scoreScreen == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "win_background");
        // temp is used right after the lookup, so the key must resolve to a texture.
        temp.wrapMode = TextureWrapMode.Clamp;
        
        // A FullRect mesh keeps the quad at the texture's full rectangle instead of a mesh trimmed
        // to opaque pixels.
        _sprite_scoreScreen = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_scoreScreen;
    }
  }
  
  Sprite _sprite_scoreScreen;
  Sprite _sprite_ia_bg_lines;
  public Sprite sprite_ia_bg_lines {
    get {
      if(_sprite_ia_bg_lines == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "ia_bg_lines");
        temp.wrapMode = TextureWrapMode.Clamp;
        // A border of all zeros slices nothing, so this sprite behaves like the borderless ones.
        Vector4 border = new Vector4(0, 0, 0, 0);
        
        _sprite_ia_bg_lines = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, border);
      }
      return _sprite_ia_bg_lines;
    }
  }
  Sprite _sprite_messageBox;
  public Sprite sprite_messageBox {
    get {
      if(_sprite_messageBox == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "message_box");
        temp.wrapMode = TextureWrapMode.Clamp;
        // A 3-pixel border on each side keeps the message box's edges unscaled when the image is
        // drawn in Sliced mode. Only the middle stretches.
        Vector4 border = new Vector4(3, 3, 3, 3);
        
        _sprite_messageBox = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, border);
      }
      return _sprite_messageBox;
    }
  }
  Sprite _sprite_popupBox;
  public Sprite sprite_popupBox {
    get {
      if(_sprite_popupBox == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "popup_box");
        temp.wrapMode = TextureWrapMode.Clamp;
        // Same slicing as the message box, with a 4-pixel border on each side.
        Vector4 border = new Vector4(4, 4, 4, 4);
        
        _sprite_popupBox = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, border);
      }
      return _sprite_popupBox;
    }
  }
  Sprite _sprite_unchecked;
  public Sprite sprite_unchecked {
    get {
      if(_sprite_unchecked == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "unchecked");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_unchecked = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_unchecked;
    }
  }
  Sprite _sprite_checked;
  public Sprite sprite_checked {
    get {
      if(_sprite_checked == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "checked");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_checked = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_checked;
    }
  }
  Sprite _sprite_hud_mech_other_sm;
  public Sprite sprite_hud_mech_other_sm {
    get {
      if(_sprite_hud_mech_other_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_mech_other_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_mech_other_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_mech_other_sm;
    }
  }
  Sprite _sprite_hud_mech_enemy_sm;
  public Sprite sprite_hud_mech_enemy_sm {
    get {
      if(_sprite_hud_mech_enemy_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_mech_enemy_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_mech_enemy_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_mech_enemy_sm;
    }
  }
  Sprite _sprite_hud_mech_ally_sm;
  public Sprite sprite_hud_mech_ally_sm {
    get {
      if(_sprite_hud_mech_ally_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_mech_ally_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_mech_ally_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_mech_ally_sm;
    }
  }
  Sprite _sprite_hud_veh_other_sm;
  public Sprite sprite_hud_veh_other_sm {
    get {
      if(_sprite_hud_veh_other_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_veh_other_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_veh_other_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_veh_other_sm;
    }
  }
  Sprite _sprite_hud_veh_enemy_sm;
  Sprite _sprite_hud_veh_ally_sm;
  Sprite _sprite_hud_target_other_sm;
  Sprite _sprite_hud_target_enemy_sm;
  Sprite _sprite_hud_target_ally_sm;
  /// <summary>
  /// Plain wrapper around _stage, which starts as Splash.
  /// </summary>
  public Stage stage {
    get {
      return _stage;
    }
    set {
      _stage = value;
    }
  }
  /// <summary>
  /// Forwards to the static Main.reader, so every MainUI shares one reader.
  /// </summary>
  public Main reader {
    get {
      return Main.reader;
    }
  }
  /// <summary>
  /// All fonts are loaded on the first read and cached. Later reads return the same dictionary.
  /// </summary>
  public Dictionary<string, ZFont> fonts {
    get {
      if(_fonts == null) {
        _fonts = ZFont.GetAllFonts();
      }
      return _fonts;
    }
  }
  /// <summary>
  /// Built only once a player mech exists. Before that it returns null, and the next read tries
  /// again.
  /// </summary>
  public MainUI.TargetingTriangle targeting {
    get {
      if(_targeting == null && Main.reader.playerMech != null) {
        _targeting = new TargetingTriangle(Main.reader.playerMech);
      }
      return _targeting;
    }
    // Setting null lets the next read build a new triangle for whatever mech is then the player's.
    set {
      _targeting = value;
    }
  }
  /// <summary>
  /// Same lazy rule as targeting. It returns null until the player mech exists, and clearing it
  /// makes the next read rebuild it.
  /// </summary>
  public MainUI.HeatBar heatBar {
    get {
      if(_heatBar == null && Main.reader.playerMech != null) {
        _heatBar = new HeatBar(Main.reader.playerMech);
      }
      return _heatBar;
    }
    set {
      _heatBar = value;
    }
  }
  public ReticleZoom retZoom {
    get {
      if(_retZoom == null) {
        // Creates a new root-level GameObject named Zoom Lens that holds the ReticleZoom. It is
        // created again if the cached component is destroyed.
        _retZoom = new GameObject("Zoom Lens").AddComponent<ReticleZoom>();
      }
      return _retZoom;
    }
  }
  /// <summary>
  /// Shared 2-by-2 texture, created on first read.
  /// </summary>
  public static Texture2D bogus {
    get {
      if(_bogus == null) {
        _bogus = new Texture2D(2, 2);
      }
      return _bogus;
    }
  }
  public Material radarMat {
    get {
      if(_radarMat == null) {
        // Shader.Find looks the shader up by name at runtime, so the named shader must be
        // available in the build for the material to be created from it.
        _radarMat = new Material(Shader.Find("UnMech3/UI/Radar"));
      }
      return _radarMat;
    }
  }
  public Material radarMaskMat {
    get {
      if(_radarMaskMat == null) {
        _radarMaskMat = new Material(Shader.Find("UnMech3/UI/RadarMask"));
      }
      return _radarMaskMat;
    }
  }
  public Material targetingTriangleMat {
    get {
      if(_targetingTriangleMat == null) {
        _targetingTriangleMat = new Material(Shader.Find("UnMech3/UI/TargetingTriangle"));
      }
      return _targetingTriangleMat;
    }
  }
  /// <summary>
  /// Same sprite recipe, for the compass and its mask. The mask reads the hud_compass_mask key.
  /// </summary>
  public Sprite hud_compass {
    get {
      if(_hud_compass == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_compass");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _hud_compass = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _hud_compass;
    }
  }
  public Sprite hud_compassMask {
    get {
      if(_hud_compassMask == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_compass_mask");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _hud_compassMask = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _hud_compassMask;
    }
  }
  public Sprite main_line1 {
    get {
      if(_main_line1 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "main_line1");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _main_line1 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _main_line1;
    }
  }
  public Sprite lab_arrow_left {
    get {
      if(_lab_arrow_left == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_arrow_left");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _lab_arrow_left = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _lab_arrow_left;
    }
  }
  public Sprite lab_arrow_right {
    get {
      if(_lab_arrow_right == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_arrow_right");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _lab_arrow_right = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _lab_arrow_right;
    }
  }
  /// <summary>
  /// Also used by DropDownCopy for the caption box and the popup list background.
  /// </summary>
  public Sprite sprite_dropDownGraphic1 {
    get {
      if(_dropDownGraphic1 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "dropdown_graphic1");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _dropDownGraphic1 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _dropDownGraphic1;
    }
  }
  public Sprite sprite_dropDownGraphic2 {
    get {
      if(_dropDownGraphic2 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "dropdown_graphic2");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _dropDownGraphic2 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _dropDownGraphic2;
    }
  }
  /// <summary>
  /// Read once by UIButtonCopy when it builds its button template.
  /// </summary>
  public Sprite sprite_MainUIButton {
    get {
      if(_sprite_MainUIButton == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mainui_button");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_MainUIButton = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_MainUIButton;
    }
  }
  /// <summary>
  /// SliderCopy puts this sprite on the slider's fill image.
  /// </summary>
  public Sprite sprite_progressFilled {
    get {
      if(_sprite_progressFilled == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "progress_filled");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_progressFilled = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_progressFilled;
    }
  }
  /// <summary>
  /// Caches into _sprite_progress. SliderCopy uses it for the slider background.
  /// </summary>
  public Sprite sprite_progressUnfilled {
    get {
      if(_sprite_progress == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "progress_unfilled");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_progress = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_progress;
    }
  }
  public Sprite sprite_Mechlab_AcceptGreen {
    get {
      if(_sprite_Mechlab_AcceptGreen == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_accept_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_AcceptGreen = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_AcceptGreen;
    }
  }
  public Sprite sprite_Mechlab_AcceptRed {
    get {
      if(_sprite_Mechlab_AcceptRed == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_accept_red");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_AcceptRed = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_AcceptRed;
    }
  }
  public Sprite sprite_Mechlab_Groups_green {
    get {
      if(_sprite_Mechlab_Groups_green == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_groups_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_Groups_green = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_Groups_green;
    }
  }
  public Sprite sprite_Mechlab_Groups_red {
    get {
      if(_sprite_Mechlab_Groups_red == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_groups_red");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_Groups_red = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_Groups_red;
    }
  }
  public Sprite sprite_Mechlab_mainEdit_green {
    get {
      if(_sprite_Mechlab_mainEdit_green == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_mainedit_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_mainEdit_green = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_mainEdit_green;
    }
  }
  public Sprite sprite_Mechlab_mainEdit_red {
    get {
      if(_sprite_Mechlab_mainEdit_red == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_mainedit_red");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_mainEdit_red = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_mainEdit_red;
    }
  }
  public Sprite sprite_Mechlab_overview_green {
    get {
      if(_sprite_Mechlab_overview_green == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_overview_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_overview_green = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_overview_green;
    }
  }
  public Sprite sprite_Mechlab_overview_red {
    get {
      if(_sprite_Mechlab_overview_red == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_overview_red");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_overview_red = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_overview_red;
    }
  }
  public Sprite sprite_Mechlab_glow {
    get {
      if(_sprite_Mechlab_glow == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "mechlab_glow");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_Mechlab_glow = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_Mechlab_glow;
    }
  }
  public Sprite sprite_HUD_enArrowUp {
    get {
      if(_sprite_HUD_enArrowUp == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_enarrow_up");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_enArrowUp = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_enArrowUp;
    }
  }
  public Sprite sprite_HUD_enArrowLeft {
    get {
      if(_sprite_HUD_enArrowLeft == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_enarrow_left");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_enArrowLeft = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_enArrowLeft;
    }
  }
  public Sprite sprite_HUD_enArrowRight {
    get {
      if(_sprite_HUD_enArrowRight == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_enarrow_right");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_enArrowRight = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_enArrowRight;
    }
  }
  public Sprite sprite_HUD_allyArrowLeft {
    get {
      if(_sprite_HUD_allyArrowLeft == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_allyarrow_left");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_allyArrowLeft = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_allyArrowLeft;
    }
  }
  public Sprite sprite_HUD_allyArrowRight {
    get {
      if(_sprite_HUD_allyArrowRight == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_allyarrow_right");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_allyArrowRight = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_allyArrowRight;
    }
  }
  public Sprite sprite_HUD_reticleBlue {
    get {
      if(_sprite_HUD_reticleBlue == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_reticle_blue");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_reticleBlue = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_reticleBlue;
    }
  }
  public Sprite sprite_HUD_reticleGreen {
    get {
      if(_sprite_HUD_reticleGreen == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_reticle_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_reticleGreen = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_reticleGreen;
    }
  }
  public Sprite sprite_HUD_reticleYellow {
    get {
      if(_sprite_HUD_reticleYellow == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_reticle_yellow");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_reticleYellow = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_reticleYellow;
    }
  }
  public Sprite sprite_HUD_reticleRed {
    get {
      if(_sprite_HUD_reticleRed == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_reticle_red");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_HUD_reticleRed = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_HUD_reticleRed;
    }
  }
  public Sprite sprite_UI_cursorOrange {
    get {
      if(_sprite_UI_cursorOrange == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "ui_cursor_orange");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_UI_cursorOrange = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_UI_cursorOrange;
    }
  }
  /// <summary>
  /// DropDownCopy also uses this sprite as the option checkmark.
  /// </summary>
  public Sprite sprite_hud_weapon_chain {
    get {
      if(_sprite_hud_weapon_chain == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_weapon_chain");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_weapon_chain = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_weapon_chain;
    }
  }
  public Sprite sprite_lab_togglel_green {
    get {
      if(_sprite_lab_togglel_green == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_togglel_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_lab_togglel_green = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_lab_togglel_green;
    }
  }
  public Sprite sprite_lab_toggler_green {
    get {
      if(_sprite_lab_toggler_green == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_toggler_green");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_lab_toggler_green = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_lab_toggler_green;
    }
  }
  /// <summary>
  /// DropDownCopy puts this on the dropdown's arrow image.
  /// </summary>
  public Sprite sprite_arrowdnmp_normal {
    get {
      if(_sprite_arrowdnmp_normal == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "arrowdnmp_normal");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_arrowdnmp_normal = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_arrowdnmp_normal;
    }
  }
  public Sprite sprite_hud_veh_enemy_sm {
    get {
      if(_sprite_hud_veh_enemy_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_veh_enemy_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_veh_enemy_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_veh_enemy_sm;
    }
  }
  public Sprite sprite_hud_veh_ally_sm {
    get {
      if(_sprite_hud_veh_ally_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_veh_ally_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_veh_ally_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_veh_ally_sm;
    }
  }
  public Sprite sprite_hud_target_other_sm {
    get {
      if(_sprite_hud_target_other_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_target_other_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_target_other_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_target_other_sm;
    }
  }
  public Sprite sprite_hud_target_enemy_sm {
    get {
      if(_sprite_hud_target_enemy_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_target_enemy_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_target_enemy_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_target_enemy_sm;
    }
  }
  public Sprite sprite_hud_target_ally_sm {
    get {
      if(_sprite_hud_target_ally_sm == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "hud_target_ally_sm");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _sprite_hud_target_ally_sm = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _sprite_hud_target_ally_sm;
    }
  }
  /// <summary>
  /// The four lab_container sprites are built with the same recipe and cached in their own fields.
  /// </summary>
  Sprite _mLabContainer1;
  public Sprite mLabContainer1 {
    get {
      if(_mLabContainer1 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_container1");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _mLabContainer1 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _mLabContainer1;
    }
  }
  Sprite _mLabContainer2;
  public Sprite mLabContainer2 {
    get {
      if(_mLabContainer2 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_container2");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _mLabContainer2 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _mLabContainer2;
    }
  }
  Sprite _mLabContainer3;
  /// <summary>
  /// DropDownCopy uses this sprite for the scrollbar handle of the option list.
  /// </summary>
  public Sprite mLabContainer3 {
    get {
      if(_mLabContainer3 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_container3");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _mLabContainer3 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _mLabContainer3;
    }
  }
  Sprite _mLabContainer4;
  public Sprite mLabContainer4 {
    get {
      if(_mLabContainer4 == null) {
        Texture2D temp = ZTexture.GetTexture(mainUI.rimageTextures, "lab_container4");
        temp.wrapMode = TextureWrapMode.Clamp;
        
        _mLabContainer4 = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
      }
      return _mLabContainer4;
    }
  }
}
