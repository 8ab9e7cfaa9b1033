/*
 * Serializes an object graph with ESerializator to a string, turns that string into bytes,
 * deserializes the bytes and checks every field of the result. The fields cover arrays, lists,
 * dictionaries, nulls inside collections, a shared instance, jagged and three-dimensional arrays,
 * a char, a DateTime and enum values. Only the types added to KnownTypes are expected to be
 * created: a fresh serializator must give null for the same bytes.
 */
using System;
using System.Collections.Generic;
using BelroRel.Client;
using Xunit;

public class SerializatorTests
{
    /// <summary>
    /// Far is set to 300 so that a value well away from the implicit 0 and 1 is also round-tripped.
    /// </summary>
    public enum Kind { First, Second, Far = 300 }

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
        /// <summary>
        /// The test gives this field the same instance as item, so identity, not just equal
        /// content, can be checked after deserialization.
        /// </summary>
        public Item sameItem;
        public List<Item> items;
        public List<string> texts;
        public Dictionary<string, List<int>> lists;
        public Dictionary<string, string> names;
        public int[][] jagged;
        public int[,,] cube;
        public char letter;
        public DateTime date;
        public Kind far;
    }

    [Fact]
    public void DeserializeGivesBackTheGraphThroughTheStringHelpersAndOnlyOfKnownTypes()
    {
        var shared = new Item { number = 5, text = "five" };
        var cube = new int[2, 2, 2];
        // Only this cell is non-zero, so reading 5 back at the same index shows that element
        // positions in the rectangular array survive.
        cube[1, 0, 1] = 5;
        var graph = new Graph
        {
            array = new[] { 1, 2 },
            list = new List<int> { 3 },
            map = new Dictionary<string, int> { { "a", 4 } },
            kind = Kind.Second,
            item = shared,
            sameItem = shared,
            items = new List<Item> { new Item { number = 6 } },
            texts = new List<string> { "a", null, "c" },
            lists = new Dictionary<string, List<int>> { { "a", new List<int> { 7 } } },
            names = new Dictionary<string, string> { { "a", null }, { "b", "bee" } },
            jagged = new[] { new[] { 1, 2 }, new[] { 3 } },
            cube = cube,
            letter = 'x',
            date = new DateTime(2020, 1, 2, 3, 4, 5),
            far = Kind.Far,
        };
        var serializator = new ESerializator();
        // This registers the three test-defined types. The final assertion relies on Deserialize
        // creating nothing whose type is missing from this set.
        serializator.KnownTypes.UnionWith(new[] { typeof(Graph), typeof(Item), typeof(Kind) });

        // The bytes come from GetBytes applied to the output of GetString, so the string helpers
        // are exercised on the way to Deserialize.
        var bytes = serializator.GetBytes(serializator.GetString(graph));
        var back = (Graph)serializator.Deserialize(bytes);

        Assert.Equal(new[] { 1, 2 }, back.array);
        Assert.Equal(new List<int> { 3 }, back.list);
        Assert.Equal(4, back.map["a"]);
        Assert.Equal(Kind.Second, back.kind);
        Assert.Equal("five", back.item.text);
        // Assert.Same checks that both fields point to one object rather than to two equal copies.
        Assert.Same(back.item, back.sameItem);
        Assert.Equal(6, back.items[0].number);
        // The null in the middle shows that null list elements keep their position.
        Assert.Equal(new[] { "a", null, "c" }, back.texts);
        Assert.Equal(new List<int> { 7 }, back.lists["a"]);
        Assert.Null(back.names["a"]);
        Assert.Equal("bee", back.names["b"]);
        Assert.Equal(new[] { 3 }, back.jagged[1]);
        Assert.Equal(5, back.cube[1, 0, 1]);
        Assert.Equal('x', back.letter);
        Assert.Equal(graph.date, back.date);
        Assert.Equal(Kind.Far, back.far);

        // A serializator that knows none of the payload's types creates none of them.
        Assert.Null(new ESerializator().Deserialize(bytes));
    }
}
