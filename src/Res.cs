using System.IO;
// The button images, PNG files in Res/ embedded beside this script. The art is missing: they are
// blank placeholders of the buttons' sizes.
public static class Res
{
    public static byte[] backspace                  = Load("backspace");
    public static byte[] question                   = Load("question");
    public static byte[] Info                       = Load("Info");
    public static byte[] Translate                  = Load("Translate");
    static byte[] Load(string name)
    {
        MemoryStream ms                             = new MemoryStream();
        using(Stream s = typeof(Res).Assembly.GetManifestResourceStream("Res." + name + ".png"))   s.CopyTo(ms);
        return ms.ToArray();
    }
}
