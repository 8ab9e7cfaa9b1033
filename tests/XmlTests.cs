/*
 * Builds EXML trees from a string, from a file and in code. Children are read by element name or
 * by id attribute. Save followed by a reload must print the same text and decode escaped attribute
 * values. A tree that was never saved must print under its rootName.
 */
using System.IO;
using BelroRel.XML;
using Xunit;

public class XmlTests
{
    /// <summary>
    /// The stage under stages carries an id, so the test reaches it as "0" rather than by its
    /// element name.
    /// </summary>
    const string Text = "<?xml version=\"1.0\"?><results><stage val=\"2\" /><stages>" +
        "<stage id=\"0\" name=\"first\" color=\"red\"><levels><level id=\"1\" val=\"3\" /></levels></stage></stages></results>";

    [Fact]
    public void TextBuildsTheTreeThatPrintAndSaveWriteBack()
    {
        var xml = new EXML(Text);

        Assert.Equal("2", xml["stage"].value);
        var stage = xml["stages"]["0"];
        Assert.Equal("first", stage.name);
        Assert.Equal("red", stage.Attribute["color"]);
        Assert.Equal("3", stage["levels"]["1"].value);

        var path = Path.GetTempFileName();
        xml.Save(path);
        var loaded = new EXML(path);
        // Equal Print output from the original and the reloaded tree shows that Save followed by
        // loading loses nothing.
        Assert.Equal(xml.Print(), loaded.Print());
        Assert.Contains("<stage id=\"0\" name=\"first\" color=\"red\">", loaded.Print());
        Assert.Equal("3", loaded["stages"]["0"]["levels"]["1"].value);
    }

    [Fact]
    public void SiblingsOfOneNameEscapedValuesAndARootNodeTreeSaveAndLoadAgain()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "<r><a><b val=\"1\" /></a><a><b val=\"2\" /></a><c val=\"x &amp; &quot;y&quot; &lt;z&gt;\" /></r>");

        var xml = new EXML(path, true);
        Assert.Equal("1", xml["a"]["b"].value);
        // Of the two sibling a elements, the test reaches the first under "a" and the second under
        // "1".
        Assert.Equal("2", xml["1"]["b"].value);

        xml.Save(path);
        var loaded = new EXML(path);
        // The entities written in the file come back decoded after saving and reloading.
        Assert.Equal("x & \"y\" <z>", loaded["c"].value);
        Assert.Equal("2", loaded["1"]["b"].value);
    }

    [Fact]
    public void ANewTreeThatWasNeverSavedPrintsUnderItsRootName()
    {
        var xml = new EXML { rootName = "results" };
        xml.Add("points", new EXMLNode("points", new System.Collections.Generic.Dictionary<string, string>()) { value = "1" });

        // The value "1" is expected as a val attribute on a self-closing element, indented two
        // spaces under the results root.
        Assert.Equal("<?xml version=\"1.0\"?>\n<results>\n  <points val=\"1\" />\n</results>", xml.Print());
    }
}
