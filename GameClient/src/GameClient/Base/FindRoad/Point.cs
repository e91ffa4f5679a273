/*
 * Grid node shared by Astar and FloydPath. It holds cell coordinates x and z, the cost G from the
 * start, the estimate H to the end, and a father link that is followed back to rebuild the path.
 * Constructors and set take a y argument but store it in z.
 */
namespace GameClient.Base.FindRoad
{
    using System.Collections.Generic;

    class point
    {
        public int x;
        public int z;
        public int G;
        public int H;
        public point father;
        public point()
        {
        }

        public point(int x, int y)
        {
            this.set(x, y);
        }

        public point(int x, int y, int g, int h, point father)
        {
            this.reset(x, y, g, h, father);
        }

        public void set(int x, int y)
        {
            this.x = x;
            this.z = y;
        }

        public void reset(int x, int y, int g, int h, point father)
        {
            this.x = x;
            this.z = y;
            this.G = g;
            this.H = h;
            this.father = father;
        }

        /// <summary>
        /// 周围的可移动点
        /// </summary>
        public static List<point> roundPointOffsets = new List<point>() { new point(0, 1), new point(0, -1), new point(1, 0), new point(1, 1), new point(1, -1), new point(-1, 0), new point(-1, 1), new point(-1, -1) };
    }
}
