/*
 * Both CreateSprite overloads build a Texture2D and pass it to NewSprite, which makes the object,
 * places it and adds a collider only on request. CreateSMBL draws one character with the shared
 * font and records the object and its advance in the caller's ACL. Each report panel is created
 * lazily on its first ON call and is afterwards only moved, between its shown spot and posHeap,
 * rather than destroyed or remade.
 */
using UnityEngine;
// Makes the scene's objects: sprites from images or plain colours, one-character glyphs, and the
// panels behind the start and update error texts. Sizes go at 100 pixels to a world unit.
public static class GO
{
// Colors
    public static Color Color_bg                    = new Color(0.92f, 0.92f, 0.92f);
    public static Color ColorDarkViolet             = new Color(0.58f, 0f, 0.83f);
    static Color ColorRep                           = new Color(1f, 0.86f, 0.86f);
// font
    const int fontSize                              = 32;
    const float pixelsPerUnit                       = 100f;
    static Font font                                = Font.CreateDynamicFontFromOSFont("Arial", fontSize);
// panels
    static GameObject repStartGO                    = null;
    static GameObject repUpdateGO                   = null;
    /// <summary>
    /// posHeap lies far from both shown panel positions, so a panel parked here stays in the scene
    /// for reuse but out of the view around them.
    /// </summary>
    static Vector3 posHeap                          = new Vector3(-100f, -100f, 0f);
    static Vector3 posRepStart                      = new Vector3(0.2f, -1.4f, 1f);
    static Vector3 posRepUpdate                     = new Vector3(0.2f, -0.4f, 1f);
// sprite
    public static GameObject CreateSprite(string name, byte[] art, Vector3 pos, Vector3 scale, bool collider)
    {
        // The 2 by 2 size is only a start: LoadImage takes width and height from the image bytes,
        // so the sprite's size follows the image.
        Texture2D tex                               = new Texture2D(2, 2);
        tex.LoadImage(art);
        return NewSprite(name, tex, pos, scale, collider);
    }
    public static GameObject CreateSprite(string name, Color color, Vector3 pos, int widthPx, int heightPx, bool collider)
    {
        Texture2D tex                               = new Texture2D(widthPx, heightPx);
        Color[] pixels                              = new Color[widthPx * heightPx];
        // For example, a 440 by 100 panel fills 44000 pixels with one colour and shows as 4.4 by
        // 1.0 world units.
        for(int i = 0; i < pixels.Length; i++)      pixels[i] = color;
        tex.SetPixels(pixels);
        tex.Apply();
        return NewSprite(name, tex, pos, Vector3.one, collider);
    }
    static GameObject NewSprite(string name, Texture2D tex, Vector3 pos, Vector3 scale, bool collider)
    {
        GameObject go                               = new GameObject(name);
        // The pivot at the texture's middle makes pos the sprite's centre, not a corner.
        go.AddComponent<SpriteRenderer>().sprite    = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        go.transform.position                       = pos;
        go.transform.localScale                     = scale;
        // Only what can be clicked gets a collider: a ray that hits the keyboard would never reach
        // KeyClick.
        if(collider)    go.AddComponent<BoxCollider>();
        return go;
    }
// smbl
    public static void CreateSMBL(string smbl, Vector3 pos, Vector3 scale, ACL C)
    {
        // C.k gets the glyph and C.n its advance in pixels at font size 32; a character that the
        // font can't show leaves C.k null.
        CharacterInfo info;
        font.RequestCharactersInTexture(smbl, fontSize);
        // Only the first character is checked and drawn, so smbl must not be empty or indexing
        // smbl[0] throws.
        if(!font.GetCharacterInfo(smbl[0], out info, fontSize))    return;
        GameObject go                               = new GameObject(smbl);
        go.AddComponent<MeshRenderer>().material    = font.material;
        TextMesh text                               = go.AddComponent<TextMesh>();
        text.font                                   = font;
        text.fontSize                               = fontSize;
        text.characterSize                          = 0.1f;
        text.color                                  = Color.black;
        text.text                                   = smbl;
        go.transform.position                       = pos;
        go.transform.localScale                     = scale;
        C.k                                         = go;
        C.n                                         = info.advance;
    }
// panels
    public static void ONrepStart()
    {
        // The null check makes repeated calls reuse one object, which is first made at posHeap and
        // then moved into place.
        if(repStartGO == null)  repStartGO          = CreateSprite("repStart", ColorRep, posHeap, 440, 100, false);
        repStartGO.transform.position               = posRepStart;
    }
    public static void OFFrepStart()
    {
        // Called before any ONrepStart, this does nothing, since no panel exists yet.
        if(repStartGO != null)  repStartGO.transform.position = posHeap;
    }
    public static void ONrepUpdate()
    {
        // The panel is 100 pixels, one world unit, high, and posRepUpdate sits one unit above
        // posRepStart, so both panels can be shown at once, edge to edge without overlapping.
        if(repUpdateGO == null) repUpdateGO         = CreateSprite("repUpdate", ColorRep, posHeap, 440, 100, false);
        repUpdateGO.transform.position              = posRepUpdate;
    }
    public static void OFFrepUpdate()
    {
        if(repUpdateGO != null) repUpdateGO.transform.position = posHeap;
    }
}
