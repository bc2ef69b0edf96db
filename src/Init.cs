/*
 * Runs a dictionary client scene in Unity. Start places the camera, buttons and hidden sprites;
 * each Update pass handles flags set by earlier clicks or keys, reads touch or mouse input, then
 * moves the camera. Text is drawn one glyph at a time: PrintText builds line records of glyphs,
 * reusing glyphs parked in a shared heap list, and freed glyphs are moved to posHeapSMBL. An
 * on-screen keyboard builds the query in CLstStrInput. Translate sends that query through PostG9
 * and prints the reply lines, and ClickStrTranslate can copy a clicked reply line back into the
 * input. All state is static, so a click only raises a flag that the next Update pass consumes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Net;
public class Init : MonoBehaviour
{
    /// <summary>
    /// Printed once at the top of the scene in Start.
    /// </summary>
    private const string ver                        = "Dic 1.6";
    /// <summary>
    /// Used as the z of beginCamera. Sprites placed by this class use z values from -4 to 2.
    /// </summary>
    private const float zCamera                     = -10f;
// mode
    public const byte modeG9                      = 254;
// param
    static                                        bool fTranslate = false, fInfo = false, fQuestion = false, fBackspace = false;
    /// <summary>
    /// Set when an error message is printed. The next button click calls ResetError, which hides
    /// the error panels.
    /// </summary>
    static bool fError                            = false;
// Camera
    static public GameObject cameraGO               = null;
    /// <summary>
    /// Start position of the camera, restored again whenever the keyboard opens so the keyboard
    /// rows are in view.
    /// </summary>
    private static Vector3 beginCamera              = new Vector3(0f, 0f, zCamera);
    /// <summary>
    /// Overwritten with Time.deltaTime while an arrow key is held, so key scrolling moves the
    /// camera one world unit per second.
    /// </summary>
    static float delta                              = 0.1f;
// keyboard click
    static bool fRight                              = false;
    static bool fLeft                               = false;
    static bool fUp                                 = false;
    static bool fDown                               = false;
    /// <summary>
    /// Set while a touch drag is in progress that began on empty space; cleared when that touch
    /// ends or is cancelled.
    /// </summary>
    static bool fTouch                              = false;
    /// <summary>
    /// Mouse counterpart of fTouch, cleared on mouse button up.
    /// </summary>
    static bool fMouseButtonDown                    = false;
// camera
    static float minX                               = -5f;
    static float maxX                               = 5f;
    static float minY                               = -90f;
    static float maxY                               = 2f;
    /// <summary>
    /// Screen position where the current touch began. Drag offsets are measured from here.
    /// </summary>
    static Vector2 startPositionTouch               = new Vector2(0f, 0f);
    static Vector3 startPositionDown                = new Vector3(0, 0, 0);
    /// <summary>
    /// Camera position at the start of a drag. The new position is computed from it each frame, not
    /// by adding steps.
    /// </summary>
    static Vector3 startPositionCamera              = new Vector3(0f, 0f, 0f);
// click
    static ACL CClick                               = null;
// error
    static bool fErrorUpdate                        = false;
    static Vector3 s                                = new Vector3(1.1f, 1.1f, 0);       // scale
    /// <summary>
    /// Serves both as line height (PrintText lowers y by d per newline) and as the base of glyph
    /// advance d * n / f. For example, a glyph whose n is 32 advances x by 0.34 * 32 / 32 = 0.34.
    /// </summary>
    static float d                                  = 0.34f;                            // step
    static float f                                  = 32f;                              // formatt
    /// <summary>
    /// Every glyph ever created. This code marks a glyph's t as "1" when it is placed and "0" when
    /// it is parked at posHeapSMBL, and PrintSMBL reuses only glyphs marked "0".
    /// </summary>
    static ACL CLstHeapSMBL                         = new ACL();
    /// <summary>
    /// Off-screen parking spot for unused glyphs. The keyboard backdrop and the marker are also
    /// hidden here.
    /// </summary>
    static Vector3 posHeapSMBL                      = new Vector3(-100, -100, 0);
    /// <summary>
    /// Start clears this list right after printing, so the version glyphs stay placed and stay
    /// marked "1". They are never parked or reused.
    /// </summary>
    static ACL   CLstStrVer                            = new ACL();
    static ACL   CLstStrStart                          = new ACL();
    static Vector3 posTextStart                     = new Vector3(-2f, -1.3f, 0f);
    static ACL   CLstStrUpdate                         = new ACL();
    static Vector3 posTextUpdate                    = new Vector3(-2f, -0.3f, 0f); 
    static ACL   CLstStrInfo                           = new ACL();
    static ACL   CLstStrTranslate                      = new ACL();
    static Vector3 posTranslate                    = new Vector3(0f, 2.8f, 0f);
    static Vector3 posTextTranslate                = new Vector3(-2.1f, 2.2f, 0f);
// input
    static ACL   CLstStrInput                          = new ACL();
    /// <summary>
    /// Start of the input line. KeyClick, SetMarker and ClickStrTranslate all measure from it.
    /// </summary>
    static Vector3 posTextInput                     = new Vector3(-2.1f, 3.3f, 0f);
    /// <summary>
    /// Same x and y as posTextInput, at z 2.
    /// </summary>
    static Vector3 posInput_bg                      = new Vector3(-2.1f, 3.3f, 2f);
// keboard
    static Vector3 posKeyboard                       = new Vector3(0f, -1.3f, -2f);
    static int width                                = 480;
    static int height                               = 760;
    /// <summary>
    /// True while the keyboard is shown. While it is true, a click on empty space below y 2.5 is
    /// treated as a key press rather than the start of a drag.
    /// </summary>
    static bool fKeyboard                           = false;
    static GameObject keyboardGO;
    static GameObject markerGO;
    // lst
    static ACL   CLstStrCif                            = new ACL();
    static ACL   CLstStrSmbl                           = new ACL();
    static ACL   CLstStrENl                            = new ACL();
    static ACL   CLstStrENu                            = new ACL();
    static ACL   CLstStrUAl                            = new ACL();
    static ACL   CLstStrUAu                            = new ACL();
    static ACL   CLstStrRU                             = new ACL();
    static ACL   CLstStrCNTR                           = new ACL();
    // y
    static float yLstStrCif                         = 2.3f;
    static float yLstStrSmbl                        = 1.8f;
    static float yLstStrEnl                         = 0.6f;
    static float yLstStrEnu                         = -0.6f;
    static float yLstStrUAl                         = -1.8f;
    static float yLstStrUAu                         = -3f;
    static float yLstStrRU                          = -4.2f;
    static float yLstStrCNTR                        = -4.7f;
    // pos
    static Vector3 posLstStrCif                     = new Vector3(-2.2f, yLstStrCif, -4f);
    static Vector3 posLstStrSmbl                    = new Vector3(-2.2f, yLstStrSmbl, -4f);
    static Vector3 posLstStrEnl                     = new Vector3(-2.2f, yLstStrEnl, -4f);
    static Vector3 posLstStrEnu                     = new Vector3(-2.2f, yLstStrEnu, -4f);
    static Vector3 posLstStrUAl                     = new Vector3(-2.2f, yLstStrUAl, -4f);
    static Vector3 posLstStrUAu                     = new Vector3(-2.2f, yLstStrUAu, -4f);
    static Vector3 posLstStrRU                      = new Vector3(-2.2f, yLstStrRU, -4f);
    /// <summary>
    /// The control row starts slightly further right than the other blocks, at x -2 instead of
    /// -2.2.
    /// </summary>
    static Vector3 posLstStrCNTR                    = new Vector3(-2f, yLstStrCNTR, -4f);
    #region proc unity
    void Awake()
    {
    }
    /// <summary>
    /// Builds the scene. Any exception, including a missing camera in InitCamera, is printed as
    /// start error text instead of stopping the app.
    /// </summary>
    void Start()
    {
        try
        {
            InitCamera();
// ver
            GO.CreateSprite("backspace", Res.backspace, new Vector3(-2f, 4.5f, 0f), new Vector3(2f, 2f, 0f), true);
            GO.CreateSprite("question", Res.question, new Vector3(2f, 4.5f, 0f), new Vector3(2f, 2f, 0f), true);
            // The returned end position is not needed here.
            PrintText(ver, new Vector3(-0.3f, 4.6f, 0f), CLstStrVer);
            // Drops the line records, so later LstSMBLtoHeap calls on this list cannot park the
            // version text.
            CLstStrVer.LstC.Clear();
// Info
            GO.CreateSprite("Info", Res.Info, new Vector3(0f, 4.2f, 0f), s, true);
// Translate
            GO.CreateSprite("Translate", Res.Translate, posTranslate, s, true);
            // Clicking this background sprite, named "input", opens the keyboard through OnClick.
            GO.CreateSprite("input", GO.Color_bg, posInput_bg, 2500, 50, true);
            // The keyboard and marker are created at the parking spot and kept in fields.
            // InputText, SetMarker and CloseKeyboard only move them.
            keyboardGO = GO.CreateSprite("keyboard", GO.Color_bg, posHeapSMBL, width, height, false);
            markerGO =  GO.CreateSprite("marker", GO.ColorDarkViolet, posHeapSMBL, 20, 40, false);
        }
        catch(Exception e)
        {
// heap StrStart
            GO.ONrepStart();
            // Parks any earlier start error text before printing, so its glyphs return to the heap
            // and can be reused.
            LstSMBLtoHeap(CLstStrStart);
// start repStart
            PrintText(e.Message, posTextStart, CLstStrStart);
            fError                                  = true;
        }
    }
    /// <summary>
    /// The flag handlers run first, so a flag raised by input in this frame is acted on in the next
    /// frame. Translate and Info call PostG9, so network or decoding failures land in the catch
    /// below.
    /// </summary>
    private void Update()
    {
        try
        {
            Translate();
            Info();
            Backspace();
            Question();
// animation click
            if(CClick != null)
            {
                // Counts down the remaining press time, 0.3 s from OnClickSetScale, by the frame
                // time. When it runs out, the saved scale is restored and CClick is released so
                // the next click is accepted.
                float n                             = (float)CClick.n;
                n                                   -= Time.deltaTime;
                if(n > 0)   CClick.n                = n;
                else
                {
                    (CClick.k as GameObject).transform.localScale = (Vector3)CClick.l;
                    CClick                          = null;
                }
            }
// Mobile
            if(Input.touchCount > 0)
            {
                // Only the first touch is read. The mouse branches below run only in frames with
                // no touches.
                TouchPhase phase                    = Input.GetTouch(0).phase;
                if(phase == TouchPhase.Began)
                {
                    startPositionTouch              = Input.GetTouch(0).position;
// check click
                    RaycastHit hit;
                    // A hit on a collider is dispatched by object name. A miss is either a key
                    // press on the on-screen keyboard or the start of a drag.
                    if(Physics.Raycast(Camera.main.ScreenPointToRay(startPositionTouch), out hit))
                    {
                        OnClick(hit.collider.gameObject);
                    }
                    else
                    {
                        // Takes the point 10 units along the click ray. Only its x and y are
                        // compared with the world positions of keys and text lines.
                        Vector3 posClick            = Camera.main.ScreenPointToRay(Input.GetTouch(0).position).GetPoint(10f);
                        // Clicks at y 2.5 or above fall through to the drag branch even when the
                        // keyboard is open.
                        if(fKeyboard && posClick.y < 2.5f)
                        {
                            KeyClick(posClick);
                        }
                        else
                        {
                            // A click on empty space both starts a drag and, when it lies right of
                            // x -2 and below y 2.5, picks a translation line at that height.
                            fTouch                  = true;
                            startPositionCamera     = cameraGO.transform.position;
                            if(posClick.y < 2.5f && posClick.x > -2f)   ClickStrTranslate(posClick.y);
                        }
                    }
                }
                else if(phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
                {
                    // Ends the touch drag, so CameraMove stops calling Input.GetTouch.
                    fTouch                          = false;
                }
            } // Mobile
// Editor    
            else if(Input.GetMouseButtonDown(0))
            {
                // Mouse path that mirrors the touch path, using startPositionDown as the drag
                // origin.
                startPositionDown                   = Input.mousePosition;
// check click
                RaycastHit hit;
                if(Physics.Raycast(Camera.main.ScreenPointToRay(startPositionDown), out hit))
                {
                    OnClick(hit.collider.gameObject);
                }
                else
                {
                    Vector3 posClick                = Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(10f);
                    if(fKeyboard && posClick.y < 2.5f)
                    {
                        KeyClick(posClick);
                    }
                    else
                    {
                        fMouseButtonDown            = true;
                        startPositionCamera         = cameraGO.transform.position;
                        if(posClick.y < 2.5f && posClick.x > -2f)   ClickStrTranslate(posClick.y);
                    }
                }
            }
            else if(Input.GetMouseButtonUp(0))
            {
                // Ends the mouse drag that started on empty space.
                fMouseButtonDown                    = false;
            }
// key
            if(Input.GetKeyDown(KeyCode.Escape))    Escape();
            else if(Input.GetKeyDown(KeyCode.Q))    Quit();
            else if(Input.GetKeyDown(KeyCode.Backspace))    fBackspace = true;
            else if(Input.GetKeyDown(KeyCode.H))    fQuestion = true;
            else if(Input.GetKeyDown(KeyCode.RightArrow))    fRight = true;
            else if(Input.GetKeyDown(KeyCode.LeftArrow))    fLeft = true;
            else if(Input.GetKeyDown(KeyCode.UpArrow))    fUp = true;
            else if(Input.GetKeyDown(KeyCode.DownArrow))    fDown = true;
// key stop move
            if(Input.GetKeyUp(KeyCode.RightArrow))    fRight = false;
            else if(Input.GetKeyUp(KeyCode.LeftArrow))    fLeft = false;
            else if(Input.GetKeyUp(KeyCode.UpArrow))    fUp = false;
            else if(Input.GetKeyUp(KeyCode.DownArrow))    fDown = false;
// camera
            CameraMove();
        }
        catch(Exception e)
        {
// repair Update
            if(!fErrorUpdate)
            {
                // Set before any other step, so an exception thrown again while printing does not
                // nest another report.
                fErrorUpdate                        = true;
                GO.ONrepUpdate();
                LstSMBLtoHeap(CLstStrUpdate);
                PrintText(e.Message, posTextUpdate, CLstStrUpdate);
                fError                              = true;
            }
        }
    }
    #endregion proc unity
    #region proc base
// click
    static void OnClick(GameObject goClick)
    {
// backspace
        if(goClick.name == "backspace")
        {
            // Each button ignores clicks while a press animation is still running, but still
            // clears any error panel.
            if(CClick == null)
            {
                OnClickSetScale(goClick);
                fBackspace                          = true;
            }
            ResetError();
        }
// Question
        else if(goClick.name == "question")
        {
            if(CClick == null)
            {
                OnClickSetScale(goClick);
                fQuestion                           = true;
            }
            ResetError();
        }
// Translate
        else if(goClick.name == "Translate")
        {
            if(CClick == null)
            {
                OnClickSetScale(goClick);
                fTranslate                          = true;
            }
            ResetError();
        }
// Info
        else if(goClick.name == "Info")
        {
            if(CClick == null)
            {
                OnClickSetScale(goClick);
                fInfo                               = true;
            }
            ResetError();
        }
// input
        else if(goClick.name == "input")
        {
            // Opening the keyboard has no press animation, so CClick stays null.
            if(CClick == null)
            {
                InputText();
            }
            ResetError();
        }
    }
    /// <summary>
    /// Shrinks x and y by a factor of 1.2 (a scale of 2 becomes about 1.667). The original scale is
    /// saved so Update can restore it after 0.3 s.
    /// </summary>
    static void OnClickSetScale(GameObject goClick)    // animation click, change scale for help
    {
// animation time
        float animation                             = 0.3f;
        Vector3 scale                               = goClick.transform.localScale;
        goClick.transform.localScale                = new Vector3(scale.x / 1.2f, scale.y / 1.2f, scale.y);
        CClick                                      = new ACL();
        CClick.k                                    = goClick;
        CClick.n                                    = animation;
        CClick.l                                    = scale;
    }
// camera
    static void BeginCamera()
    {
        cameraGO.transform.position                 = beginCamera;
    }

    #endregion proc base
    #region print text
// spite smbl
    static Vector3 PrintText(string text, Vector3 pos, ACL CLstStr)
    {
        // The line's start position is stored with the line record. ClickStrTranslate reads it
        // back to match a click height.
        ACL CLine                                   = new ACL{l = pos};
        StringBuilder sb                            = new StringBuilder(text);
        // Kept so every newline returns to the left edge of the block.
        float x                                     = pos.x;
        for(int i = 0; i < sb.Length; i++)
        {
            if(sb[i] == '\n')
            {
                pos.x                               = x;
                pos.y                              -= d;
                // A newline closes the current line: it is added to CLstStr, then a new line
                // starts at the reset x, one step d lower.
                CLstStr.C                           = CLine; CLine = new ACL{l = pos};
            }
            else
            {
                // Each character becomes its own glyph, and pos advances past it.
                pos                                 = PrintSMBL(Convert.ToString(sb[i]), pos, CLine);
            }
        }
        // A trailing newline does not add an empty final line. A newline inside the text still
        // adds its line even when that line is empty.
        if(CLine.LstC.Count > 0)     CLstStr.C      = CLine;
        // Returns the position just after the last glyph. Start and InputText ignore it.
        return pos;
    }
    /// <summary>
    /// Reuses the first parked glyph with the same text. Only when none is free does it ask
    /// GO.CreateSMBL for a new one, which then joins the heap. The search is linear in the number
    /// of glyphs ever created.
    /// </summary>
    static Vector3 PrintSMBL(string smbl, Vector3 posSMBL, ACL CLstSMBL)
    {
        foreach(ACL Csmbl in CLstHeapSMBL.LstC)
        {
            if(Csmbl.text == smbl && Csmbl.t == "0")
            {
                Csmbl.t                             = "1";
                (Csmbl.k as GameObject).transform.position = posSMBL;
                posSMBL.x                          += d * (int)Csmbl.n / f;
                CLstSMBL.C                          = Csmbl;
                return posSMBL;
            }
        }
// new
        ACL CNewSMBL                                = new ACL{text = smbl, t = "1"};
        // When creation leaves k null, the character is dropped: it is not added to any list and
        // pos is not advanced.
        GO.CreateSMBL(smbl, posSMBL, s, CNewSMBL);
// new SMBL
        if(CNewSMBL.k != null)
        {
            CLstHeapSMBL.C                          = CNewSMBL;
            posSMBL.x                              += d * (int)CNewSMBL.n / f;
            CLstSMBL.C                              = CNewSMBL;
        }
        return posSMBL;
    }
    /// <summary>
    /// Parks every glyph of every line and empties the lists. The glyph objects stay in
    /// CLstHeapSMBL marked "0", ready for reuse.
    /// </summary>
    static void LstSMBLtoHeap(ACL CLstStr)
    {
        foreach(ACL CStr in CLstStr.LstC)
        {
            foreach(ACL CSMBL in CStr.LstC)
            {
                CSMBL.t                             = "0";
                (CSMBL.k as GameObject).transform.position = posHeapSMBL;
            }
            CStr.LstC.Clear();
        }
        CLstStr.LstC.Clear();
    }
    /// <summary>
    /// Removes only the last glyph of the last line, and drops that line once it is empty. When the
    /// last line is already empty, nothing changes.
    /// </summary>
    static void LastSMBLtoHeap(ACL CLstStr)
    {
        if(CLstStr.LstC.Count > 0)
        {
            ACL CStr                                = CLstStr.LstC[CLstStr.LstC.Count - 1];
            if(CStr.LstC.Count > 0)
            {
                ACL CSMBL                           = CStr.LstC[CStr.LstC.Count - 1];
                CSMBL.t                             = "0";
                (CSMBL.k as GameObject).transform.position = posHeapSMBL;
                CStr.LstC.Remove(CSMBL);
                if(CStr.LstC.Count == 0)    CLstStr.LstC.Remove(CStr);
            }
        }
    }
#endregion print text
// Info
    static void Info()
    {
        // Each press reparks the old info text and prints a fresh result from the server.
        if(fInfo)
        {
            fInfo                                   = false;
            LstSMBLtoHeap(CLstStrInfo);
            PrintText(InfoG9(), new Vector3(-2.5f, 3.8f, 0f), CLstStrInfo);
        }
    }
    static string InfoG9()
    {
        // Makes five separate blocking requests, one per field, and joins the n of each reply with
        // spaces after the fixed leading text.
        return "http://dictionary.example " + PostG9(new ACL{text= "Name", t = "RCCLG9", n = "-DictionaryAll.rccl"}).n + " " + PostG9(new ACL{text= "Type", t = "RCCLG9", n = "-DictionaryAll.rccl"}).n + " " + PostG9(new ACL{text= "Note", t = "RCCLG9", n = "-DictionaryAll.rccl"}).n + " " + PostG9(new ACL{text= "Label", t = "RCCLG9", n = "-DictionaryAll.rccl"}).n + " " + PostG9(new ACL{text= "Length", t = "RCCLG9", n = "-DictionaryAll.rccl"}).n;
    }
// Translate
    static void InputText()
    {
        // Ignores repeated clicks while the keyboard is open.
        if(fKeyboard)   return;
// reset pos Camera
        fKeyboard                                   = true;

        cameraGO.transform.position                 = beginCamera;
// clear first 
        LstSMBLtoHeap(CLstStrTranslate);
// reset Keyboard
        keyboardGO.transform.position               = posKeyboard;
// clear preview
        LstSMBLtoHeap(CLstStrCif);
        // The runs of spaces in these layout strings only set spacing. SearchKey skips glyphs
        // whose text is a space.
        PrintText("1  2   3  4   5  6   7  8   9  0", posLstStrCif, CLstStrCif);
        LstSMBLtoHeap(CLstStrSmbl);
        PrintText("~  `  !  @  #  $  %  ^  &  (  )\n_  -  +  =   [  ]   {  }   \\  |  /\n;   :   \"    '   ,   .   <   >   ?", posLstStrSmbl, CLstStrSmbl);
        LstSMBLtoHeap(CLstStrENl);
        PrintText(" q  w  e  r  t  y  u  i  o  p\na   s   d   f   g   h   j   k   l\n z   x   c   v   b   n   m", posLstStrEnl, CLstStrENl);
        LstSMBLtoHeap(CLstStrENu);
        PrintText("Q  W  E  R  T  Y  U  I  O  P\nA  S  D  F  G  H  J  K  L\nZ  X  C  V  B  N  M", posLstStrEnu, CLstStrENu);
        LstSMBLtoHeap(CLstStrUAl);
        PrintText("й  ц  у  к  е  н  г  ш щ  з  х\nф  і  в  а  п  р  о  л  д  ж є\nя  ч  с  м  и  т  ь  б  ю  ї", posLstStrUAl, CLstStrUAl);
        LstSMBLtoHeap(CLstStrUAu);
        PrintText("Й  Ц  У  К  Е  Н  Г Ш Щ З  Х\nФ  І  В  А  П  Р  О  Л Д Ж Є\nЯ  Ч  С  М  И  Т  Ь  Б  Ю  Ї", posLstStrUAu, CLstStrUAu);
        LstSMBLtoHeap(CLstStrRU);
        PrintText("е  ъ  ы  э  и  Е  Ъ  Ы  Э  И", posLstStrRU, CLstStrRU);
        LstSMBLtoHeap(CLstStrCNTR);
        // Each character of this row is a separate hit box. KeyClick treats any underscore as the
        // space key, any '<' or '-' as delete, and any letter of "Enter" as close.
        PrintText("_________    <--    Enter", posLstStrCNTR, CLstStrCNTR);
// marker
        SetMarker();
    }
    static void KeyClick(Vector3 posClick)
    {
// pos input
        Vector3 posInput                            = posTextInput;
        foreach(ACL CStr in CLstStrInput.LstC)
        {
            foreach(ACL Csmbl in CStr.LstC)
            {
                posInput                            = (Csmbl.k as GameObject).transform.position;
                posInput.x                         += d * (int)Csmbl.n / f;
            }
        }
        // The blocks are tried in order and the first hit box that matches wins.
        if(SearchKey(CLstStrCif, posInput, posClick))   return;
        if(SearchKey(CLstStrSmbl, posInput, posClick))   return;
        if(SearchKey(CLstStrENl, posInput, posClick))   return;
        if(SearchKey(CLstStrENu, posInput, posClick))   return;
        if(SearchKey(CLstStrUAl, posInput, posClick))   return;
        if(SearchKey(CLstStrUAu, posInput, posClick))   return;
        if(SearchKey(CLstStrRU, posInput, posClick))    return;
// key CNTR
        foreach(ACL CStr in CLstStrCNTR.LstC)
        {
// Enter
            foreach(ACL Csmbl in CStr.LstC)
            {
                Vector3 posKey                      = (Csmbl.k as GameObject).transform.position;
                // The hit box around a key glyph spans x from -0.085 to +0.238 and y from -0.17 to
                // about +0.113 relative to the glyph, with d at 0.34.
                if(posClick.x > posKey.x - d * 0.25f && posClick.x < posKey.x + d * 0.7f &&
                    posClick.y > posKey.y - d * 0.5f && posClick.y < posKey.y + d / 3f)
                {
                    if(Csmbl.text == "_")
                    {
                        // Appends a space at the end of the input and moves the marker after it.
                        PrintText(" ", posInput, CLstStrInput);
                        SetMarker();
                        return;
                    }
                    else if(Csmbl.text == "E" || Csmbl.text == "n" || Csmbl.text == "t" || Csmbl.text == "e" || Csmbl.text == "r")
                    {
                        CloseKeyboard();
                        return;
                    }
                    else if(Csmbl.text == "<" || Csmbl.text == "-")
                    {
                        LastSMBLtoHeap(CLstStrInput);
                        SetMarker();
                        return;
                    }
                }
            }
        } // key CNTR
    }
    /// <summary>
    /// Appends the first hit key's text to the input and returns true; returns false when no key in
    /// this block matches.
    /// </summary>
    static bool SearchKey(ACL CLstStr, Vector3 posInput, Vector3 posClick)
    {
        foreach(ACL CStr in CLstStr.LstC)
        {
            foreach(ACL Csmbl in CStr.LstC)
            {
                Vector3 posKey                      = (Csmbl.k as GameObject).transform.position;
                if(posClick.x > posKey.x - d * 0.25f && posClick.x < posKey.x + d * 0.7f &&
                    posClick.y > posKey.y - d * 0.5f && posClick.y < posKey.y + d / 3f && Csmbl.text != " ")
                {
                    PrintText(Csmbl.text, posInput, CLstStrInput);
                    SetMarker();
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Places the marker after the last input glyph plus a gap of 0.4 * d (0.136). With empty input
    /// it sits at posTextInput.
    /// </summary>
    static void SetMarker()
    {
        Vector3 posInput                            = posTextInput;
        foreach(ACL CStr in CLstStrInput.LstC)
        {
            foreach(ACL Csmbl in CStr.LstC)
            {
                posInput                            = (Csmbl.k as GameObject).transform.position;
                posInput.x                         += (d * (int)Csmbl.n / f + d * 0.4f);
            }
        }
        markerGO.transform.position                 = posInput;
    }
    /// <summary>
    /// Undoes InputText: hides the backdrop and marker and parks every keyboard block. The typed
    /// input stays on screen.
    /// </summary>
    static void CloseKeyboard()
    {
        fKeyboard                                   = false;
        keyboardGO.transform.position = posHeapSMBL;
        LstSMBLtoHeap(CLstStrCif);
        LstSMBLtoHeap(CLstStrSmbl);
        LstSMBLtoHeap(CLstStrENl);
        LstSMBLtoHeap(CLstStrENu);
        LstSMBLtoHeap(CLstStrUAl);
        LstSMBLtoHeap(CLstStrUAu);
        LstSMBLtoHeap(CLstStrRU);
        LstSMBLtoHeap(CLstStrCNTR);
        markerGO.transform.position                 = posHeapSMBL;
    }
    /// <summary>
    /// Joins all input glyph texts. Concatenating onto null yields the first text, so text stays
    /// null only when the input is empty. Input made only of spaces trims to empty and sends
    /// nothing, leaving the old translation in place.
    /// </summary>
    static void Translate()
    {
        if(fTranslate)
        {
            fTranslate                              = false;
            if(fKeyboard)   CloseKeyboard();
            string text                             = null;
            foreach(ACL CStr in CLstStrInput.LstC)
            {
                foreach(ACL Csmbl in CStr.LstC)
                {
                    text                           += Csmbl.text;
                }
            }
            if(text != null && text.Length > 0)    text = text.Trim();    
            if(text != null && text.Length > 0)
            {
                LstSMBLtoHeap(CLstStrTranslate);
                // When TranslateG9 returns null, StringBuilder starts empty and nothing is
                // printed, so the output area is left blank.
                PrintText(TranslateG9(text), posTextTranslate, CLstStrTranslate);
            }
        }
    }
    /// <summary>
    /// Wraps the query as an "all" mask inside a "SearchGroupContent" request. Each child of a
    /// reply group is turned into one line of text, groups are separated by blank lines, and the
    /// trailing newlines are trimmed.
    /// </summary>
    static string TranslateG9(string text)
    {
        string result                               = null;
// mask
        ACL Cmask                                   = new ACL{text = "all", n = "maskACL", C = new ACL{b = ACL.ToBA(text)}};
        ACL CGroup                                  = new ACL{text = "SearchGroupContent", t = "RCCLG9", n = "-DictionaryAll.rccl", C = Cmask};
        ACL Cres                                    = PostG9(CGroup);
        // Any reply text other than "OK" gives null, and nothing is printed.
        if(Cres.text != "OK")   return null;
        foreach(ACL CL in Cres.C.LstC)
        {
            ACL CAll                                = new ACL{text = ACL.ToStr(CL.b)};
            foreach(ACL Ci in CL.LstC)
            {
                ACL CAllNew                         = new ACL();
                foreach(ACL Csmbl in Ci.LstC)
                {
                    // Joins the decoded strings of a child's items into one line.
                    CAllNew.text                    += ACL.ToStr(Csmbl.b);
                }
                CAll.C                              = CAllNew;
            }
            // Only the children returned by ACL.SortLstC are printed. The group's own decoded text
            // is not printed.
            foreach(ACL Ci in ACL.SortLstC(CAll).LstC)
            {
                result                              += Ci.text + "\n";
            }
            result                                  += "\n";
        } 
        if(result != null)  result                  = result.TrimEnd(new char[] {'\n'}); 
        return result;
    }
    /// <summary>
    /// Copies the translation line at the clicked height into the input, replacing it. Lines are d
    /// apart and the window is the open interval ±d/2, so at most one line matches. Blank separator
    /// lines fail the Trim check.
    /// </summary>
    static void ClickStrTranslate(float clickY)
    {
        foreach(ACL CStr in CLstStrTranslate.LstC)
        {
            Vector3 posStr                          = (Vector3)CStr.l;
            if(clickY < posStr.y + d / 2f && clickY > posStr.y - d / 2f)
            {
                string result                       = null;
                foreach(ACL Csmbl in CStr.LstC)
                {
                    result                         += Csmbl.text;
                }
                if(result != null && result.Trim().Length > 0)
                {
                    LstSMBLtoHeap(CLstStrInput);
                    PrintText(result, posTextInput, CLstStrInput);
                }
            }
        }
    }
// key
    static void Escape()
    {
        // Bound to the Escape key, and behaves the same as Quit.
        Application.Quit();
    }
    static void Quit()
    {
        Application.Quit();
    }
    static void Backspace()
    {
        if(fBackspace)
        {
            fBackspace                              = false;
            // Opens the main site in the browser, then clears the flag so it opens once per
            // request.
            Application.OpenURL("https://dictionary.example");
        }
    }
    static void Question()
    {
        if(fQuestion)
        {
            fQuestion                               = false;
            // Opens the about page in the browser, in response to the question button or the H
            // key.
            Application.OpenURL("https://dictionary.example/Pg/Index/PgF-PgF_DicAbout");
        }
    }
    static void ResetError()
    {
        if(fError)
        {
            fError                                  = false;
            fErrorUpdate                            = false;
            // Hides both error panels and parks their text; it runs only once per error because
            // fError is cleared, and the next failure in Update shows its panel again.
            GO.OFFrepUpdate();
            LstSMBLtoHeap(CLstStrUpdate);
            GO.OFFrepStart();
            LstSMBLtoHeap(CLstStrStart);
        }
    }
// camera
    static void CameraMove()
    {
        // A drag converts screen pixels into world units at 50 px per unit and moves against the
        // pointer. For example, dragging 100 px right moves the camera 2 units left of its start,
        // clamped to [-5, 5].
        if(fTouch)
        {
            // fTouch is cleared on TouchPhase.Ended or Canceled, the last phase of a touch.
            var touch                               = Input.GetTouch(0);
            Vector3 position                        = touch.position;
            Vector2 positionTemp                    = new Vector2((position.x - startPositionTouch.x) / 50, (position.y - startPositionTouch.y) / 50);
            Vector2 posNew                          = new Vector2(startPositionCamera.x - positionTemp.x, startPositionCamera.y - positionTemp.y);
            if(posNew.x < minX)       posNew.x      = minX;
            else if(posNew.x > maxX)  posNew.x      = maxX;
            if(posNew.y < minY)       posNew.y      = minY;
            else if(posNew.y > maxY)  posNew.y      = maxY;
            cameraGO.transform.position             = new Vector3(posNew.x, posNew.y, startPositionCamera.z);
        }
        else if(fMouseButtonDown)
        {
            Vector3 position                        = Input.mousePosition;
            Vector2 positionTemp                    = new Vector2((position.x - startPositionDown.x) / 50, (position.y - startPositionDown.y) / 50);
            Vector2 posNew                          = new Vector2(startPositionCamera.x - positionTemp.x, startPositionCamera.y - positionTemp.y);
            if(posNew.x < minX)       posNew.x      = minX;
            else if(posNew.x > maxX)  posNew.x      = maxX;
            if(posNew.y < minY)       posNew.y      = minY;
            else if(posNew.y > maxY)  posNew.y      = maxY;
            cameraGO.transform.position             = new Vector3(posNew.x, posNew.y, startPositionCamera.z);
        }
// key
        else if(fRight || fLeft || fUp || fDown)
        {
            // Arrow keys move a fixed distance per second. Each axis stops one step short of its
            // bound instead of clamping.
            delta                                   = Time.deltaTime;
            Vector3 pos                             = cameraGO.transform.position;
// <-
            if(fRight && pos.x - delta > minX)      pos.x -= delta;
// ->
            if(fLeft && pos.x + delta < maxX)    pos.x += delta;
// v
            if(fUp && pos.y - delta > minY)      pos.y -= delta;
// ^
            if(fDown && pos.y + delta < maxY)    pos.y += delta;
            cameraGO.transform.position             = pos;
        }
    }
    #region init
    static void InitCamera()
    {
        // Throws when the camera object is absent. Start's catch then shows the message as start
        // error text.
        cameraGO                                    = GameObject.Find("Main Camera");
        if(cameraGO == null)    throw new Exception("Camera is absent");
        cameraGO.isStatic                           = true;
        cameraGO.transform.position                 = beginCamera;          // camera pos
        Camera CObj                                 = cameraGO.GetComponent<Camera>();
        // Sets an orthographic camera with a solid white background.
        CObj.orthographic                           = true;
        CObj.clearFlags                             = CameraClearFlags.SolidColor;
        CObj.backgroundColor                        = Color.white;
    }
    #endregion init
// G9
    public static ACL PostG9(ACL Creq)
    {
      // The request is encoded with CKBL in mode modeG9, Base64-encoded, and sent as a form body
      // starting with '='. The call is synchronous and blocks the frame until the reply arrives;
      // the streams and the response are closed even when the connection fails midway.
      byte[]        data                            = Encoding.UTF8.GetBytes("=" + Convert.ToBase64String(new CKBL(Creq, modeG9).ToCKB()));
      // Posts to the service endpoint. Network errors propagate to the caller, and in Update they
      // are shown as error text.
      WebRequest    request                         = WebRequest.Create("http://dictionary.example/gtk/g9");
      request.Method                                = "POST";
      request.ContentType                           = "application/x-www-form-urlencoded";
      // ContentLength is set before GetRequestStream, as WebRequest requires.
      request.ContentLength                         = data.Length;
      using Stream  stream                          = request.GetRequestStream();
      stream.Write(data, 0, data.Length);
      // Closing the request stream before GetResponse finishes sending the body.
      stream.Close();
      using WebResponse response                    = request.GetResponse();
      using Stream  dataStream                      = response.GetResponseStream();
      StreamReader  reader                          = new StreamReader(dataStream);
      // Strips every double quote so a quoted Base64 reply decodes. A reply that is not valid
      // Base64 makes Convert.FromBase64String throw.
      string        text = reader.ReadToEnd().Replace("\"", null);
      return                                        CKBL.FromCKB(Convert.FromBase64String(text));
    }
}
