/*
 * Feeds an indented text description of a resource to MetaDataParser and walks the MetaElement
 * tree it builds. Each line gives a kind, a name and a type, followed by optional flags such as
 * opc, bit=, size=, lower= and upper=. Two more spaces of indentation nest a line under the one
 * before it. Elements link to their parent, first child and previous and next siblings, and sizes
 * and instance paths are derived from that tree. Init must run before GetMetaRoot.
 */
using System.Text;
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class MetaDataParserTests
    {
        /// <summary>
        /// The root has two children, task and Main. Main has six direct fields: counter, ready,
        /// text, origin, points and grid.
        /// </summary>
        private const string MetaData =
            "resource RES CONFIG\n" +
            "  task Cyclic TASK\n" +
            "  program Main MainProgram\n" +
            "    elementary counter DINT opc\n" +
            "    elementary ready BOOL bit=3\n" +
            "    string text STRING size=80\n" +
            "    struct origin Point\n" +
            "      elementary x DINT\n" +
            "      elementary y REAL\n" +
            "    array points Point lower=1 upper=10\n" +
            "      elementary x DINT\n" +
            "      elementary y REAL\n" +
            "    array grid Row lower=0 upper=1\n" +
            "      array cells Cell lower=0 upper=2\n" +
            "        elementary v LREAL\n";

        private static MetaElement Parse(string text)
        {
            var parser = new MetaDataParser();
            parser.Init(Encoding.UTF8.GetBytes(text));
            return parser.GetMetaRoot();
        }

        [Fact]
        public void TreeMatchesTheText()
        {
            var root = Parse(MetaData);
            Assert.True(root.IsResource());
            Assert.Equal("RES", root.GetName());
            Assert.Null(root.GetParent());
            Assert.Null(root.GetNextElement());
            Assert.Equal(2u, root.GetFieldAmount());

            var task = root.GetChild();
            Assert.True(task.IsTask());
            Assert.Null(task.GetPreviousElement());
            Assert.Null(task.GetChild());
            var main = task.GetNextElement();
            Assert.True(main.IsProgram());
            Assert.Equal("RES", main.GetParent().GetName());
            Assert.Null(main.GetNextElement());
            // GetFieldAmount counts only direct children, so fields inside origin, points and grid
            // are not included.
            Assert.Equal(6u, main.GetFieldAmount());

            var counter = main.GetChild();
            // A DINT maps to Int32 with a data size of 4.
            Assert.Equal(("counter", "DINT", MetaElementType.Int32, 4u), (counter.GetName(), counter.GetTypeName(), counter.GetDataType(), counter.GetDataSize()));
            Assert.True(counter.IsElementary() && counter.IsValueType() && counter.IsOPC());
            Assert.Equal("Main.counter", counter.GetInstancePath());
            // Path depth counts the path segments, so Main plus counter gives 2.
            Assert.Equal(2u, counter.GetInstancePathDepth());

            var ready = counter.GetNextElement();
            // bit=3 becomes the bit position, and a BOOL has a size of 1.
            Assert.Equal((MetaElementType.Boolean, 1u, (short)3), (ready.GetDataType(), ready.GetDataSize(), ready.GetBitPosition()));
            Assert.False(ready.IsOPC());

            var text = ready.GetNextElement();
            Assert.True(text.IsString());
            // A string is not a value type, and its data size comes straight from size=80.
            Assert.False(text.IsValueType());
            Assert.Equal((MetaElementType.String, 80u), (text.GetDataType(), text.GetDataSize()));

            var origin = text.GetNextElement();
            Assert.True(origin.IsStruct() && origin.IsValueType());
            // A struct's size is the sum of its fields: x DINT (4) plus y REAL (4) gives 8.
            Assert.Equal((MetaElementType.Struct, 8u, 2u, "Point"), (origin.GetDataType(), origin.GetDataSize(), origin.GetFieldAmount(), origin.GetTypeName()));

            var points = origin.GetNextElement();
            Assert.True(points.IsArray());
            Assert.Equal("origin", points.GetPreviousElement().GetName());
            // An array's size is the element count times the element size. Bounds 1 to 10 give 10
            // Point elements of 8 each, which is 80.
            Assert.Equal((MetaElementType.Array, 1u, 10u, "Point", 80u), (points.GetDataType(), points.GetLowerBound(), points.GetUpperBound(), points.GetArrayTypeName(), points.GetDataSize()));
            var x = points.GetChild();
            // Fields under an array get a {0} placeholder for the index, and the array adds a
            // level, so the depth is 3.
            Assert.Equal("Main.points[{0}].x", x.GetInstancePath());
            Assert.Equal(3u, x.GetInstancePathDepth());
            Assert.Equal("points", x.GetParent().GetName());
            Assert.Null(x.GetChild());
            Assert.Null(x.GetNextElement().GetNextElement());

            var grid = points.GetNextElement();
            Assert.Null(grid.GetNextElement());
            // Nested arrays multiply. Each cell is an LREAL of 8, three cells (0 to 2) make a row
            // of 24, and two rows (0 to 1) make 48.
            Assert.Equal(48u, grid.GetDataSize());
            var v = grid.GetChild().GetChild();
            Assert.Equal("Main.grid[{0}].cells[{1}].v", v.GetInstancePath());
            // Each array level adds its own numbered placeholder. The leaf has no array type name,
            // so it returns string.Empty.
            Assert.Equal(string.Empty, v.GetArrayTypeName());
        }

        [Fact]
        public void InvalidTextOrNoInitThrows()
        {
            var uninitialized = new MetaDataParser();
            // Calling GetMetaRoot before Init throws.
            Assert.Throws<PlciException>(() => uninitialized.GetMetaRoot());

            // Each of these is rejected: an unknown kind, indentation that skips levels, an array
            // with no upper bound, and text with no resource line.
            foreach (var text in new[]
            {
                "resource RES CONFIG\n  variable x DINT\n",
                "resource RES CONFIG\n      elementary x DINT\n",
                "resource RES CONFIG\n  array a DINT lower=0\n",
                "\n",
            })
            {
                Assert.Throws<PlciException>(() => Parse(text));
            }
        }
    }
}
