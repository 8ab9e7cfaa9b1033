using System.Collections.Generic;
using BelroRel.Client;
using Xunit;

public class SerializatorTests
{
    public enum Kind { First, Second }

    public class Item
    {
        public int number;
        public string text;
    }

    public class Graph
    {
        public int[] array;
        public List<int> list;
        public Dictionary<string, int> map;
        public Kind kind;
        public Item item;
        public Item sameItem;
        public List<Item> items;
    }

    [Fact]
    public void DeserializeGivesBackTheGraph()
    {
        var shared = new Item { number = 5, text = "five" };
        var graph = new Graph
        {
            array = new[] { 1, 2 },
            list = new List<int> { 3 },
            map = new Dictionary<string, int> { { "a", 4 } },
            kind = Kind.Second,
            item = shared,
            sameItem = shared,
            items = new List<Item> { new Item { number = 6 } },
        };

        var back = (Graph)new ESerializator().Deserialize(new ESerializator().Serialize(graph));

        Assert.Equal(new[] { 1, 2 }, back.array);
        Assert.Equal(new List<int> { 3 }, back.list);
        Assert.Equal(4, back.map["a"]);
        Assert.Equal(Kind.Second, back.kind);
        Assert.Equal("five", back.item.text);
        Assert.Same(back.item, back.sameItem);
        Assert.Equal(6, back.items[0].number);
    }
}
