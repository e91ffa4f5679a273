/*
 * Turns the A* node chain held by Astar into a shorter list of points. It first rebuilds the
 * start-to-end chain from the end node's father links. It then removes points that only continue
 * in the same step direction. Next it removes every run of points that a straight line can skip,
 * judged by rasterising the line and asking Astar.IsWay for each cell it touches. The result list,
 * the path list and the line buffer are reused between calls.
 */
namespace GameClient.Base.FindRoad
{
    using System;
    using System.Collections.Generic;
    using GameLoader;
    using UnityEngine;
    using Object = UnityEngine.Object;

    class FloydPath
    {
        private Astar astar;
        public FloydPath(Astar astar)
        {
            this.astar = astar;
        }

        private List<int> result = new List<int>();
        private List<point> pathList = new List<point>();
        /// <summary>
        /// The caller must have finished a search in which endPoint is still in Astar's open list.
        /// pathList is changed in place by floyd, and the returned array is a copy.
        /// </summary>
        public int[] floydPath(point startPoint, point endPoint, int beginTime)
        {
            this.pathList.Clear();
            var p = this.astar.get_object(endPoint.x, endPoint.z);
            this.pathList.Insert(0, p);
            while (p.father != null)
            {
                p = p.father;
                this.pathList.Insert(0, p);
            }
            if (this.astar.isTrace)
            {
                this.astar.printPathList(this.pathList, Color.black);
                GameLog.instance.Info(string.Format("findPath [{0},{1}]  [{2},{3}] len={4} cost={5}ms", startPoint.x, startPoint.z, endPoint.x, endPoint.z, this.pathList.Count, System.Environment.TickCount - beginTime));
                // Only the local copy of beginTime is reset, so that the second log measures just
                // the smoothing step.
                beginTime = System.Environment.TickCount;
            }
            this.result.Clear();
            var list = this.floyd(this.pathList);
            var len = list.Count;
            for (var i = 0; i < len; i++)
            {
                this.result.Add(list[i].x);
                this.result.Add(list[i].z);
            }

            if (this.astar.isTrace)
            {
                this.astar.printPathList(list, Color.red);
                GameLog.instance.Info(string.Format("floydPath [{0},{1}]  [{2},{3}] len={4} cost={5}ms", startPoint.x, startPoint.z, endPoint.x, endPoint.z, list.Count, System.Environment.TickCount - beginTime));
            }
            return this.result.ToArray();
        }

        private List<point> fxResult = new List<point>();
        private Vector2 lastDirection = Vector2.zero;
        private Vector2 lastPoint = Vector2.zero;
        private Vector2 nextPoint = Vector2.zero;
        private Vector2 newDirection = Vector2.zero;
        /// <summary>
        /// 路线修正，主要是修正断路和加密路线，让移动看起来更平滑，也可用于优化寻路路径
        /// </summary>
        private List<point> fixPath(List<point> path)
        {
            var beginTime = System.Environment.TickCount;
            this.fxResult.Clear();
            this.lastDirection.Set(0, 0);
            this.lastPoint.Set(0, 0);
            this.nextPoint.Set(0, 0);
            this.newDirection.Set(0, 0);

            var len = path.Count;
            for (var i = 0; i < len; ++i)
            {
                this.nextPoint.Set(path[i].x, path[i].z);
                if (this.lastPoint == Vector2.zero)
                {
                    this.fxResult.Add(path[i]);
                }
                else
                {
                    this.newDirection.Set(this.nextPoint.x - this.lastPoint.x, this.nextPoint.y - this.lastPoint.y);
                    if (this.newDirection != this.lastDirection)
                    {
                        this.fxResult.Add(path[i]);
                        this.lastDirection.Set(this.newDirection.x, this.newDirection.y);
                    }
                    else if (len - 1 == i)
                    {
                        this.fxResult.Add(path[i]);
                    }
                }
                this.lastPoint.Set(this.nextPoint.x, this.nextPoint.y);
            }
            if (this.astar.isTrace)
            {
                GameLog.instance.Info(string.Format("fixPath cost={0}ms", System.Environment.TickCount - beginTime));
            }
            return this.fxResult;
        }

        private point vector = new point(0, 0);
        private point tempVector = new point(0, 0);
        private Vector2 lineStart = Vector2.zero;
        private Vector2 lineEnd = Vector2.zero;
        /// <summary>
        /// Returns null for null input. Otherwise the list passed in is changed in place and
        /// returned.
        /// </summary>
        private List<point> floyd(List<point> _path)
        {
            if (_path == null)
            {
                return null;
            }

            var p = _path;
            var len = p.Count;
            // Works backwards, comparing each step with the step after it, and removes the shared
            // middle point when the two match. For example, (0,0),(1,0),(2,0),(2,1) becomes
            // (0,0),(2,0),(2,1), because both steps around (1,0) are (1,0).
            if (len > 2)
            {
                this.vector.set(0, 0);
                this.tempVector.set(0, 0);
                this.floydVector(this.vector, p[len - 1], p[len - 2]);
                for (var i = p.Count - 3; 0 <= i; --i)
                {
                    this.floydVector(this.tempVector, p[i + 1], p[i]);
                    if (this.vector.x == this.tempVector.x && this.vector.z == this.tempVector.z)
                    {
                        p.RemoveAt(i + 1);
                    }
                    else
                    {
                        this.vector.x = this.tempVector.x;
                        this.vector.z = this.tempVector.z;
                    }
                }
            }
            len = p.Count;
            // For each point i, counted from the end, the earliest point j at least two places
            // before it that has a clear line to i is linked to it directly, and all points
            // between them are removed.
            for (var i = len - 1; i >= 0; --i)
            {
                for (var j = 0; j <= i - 2; ++j)
                {
                    if (this.floydCrossAble(p[i], p[j]))
                    {
                        for (var k = i - 1; k > j; --k)
                        {
                            p.RemoveAt(k);
                        }
                        // The for loop's --i runs next, so the search continues from the kept
                        // point j, which may have a shortcut of its own.
                        i = j + 1;
                        len = p.Count;
                        break;
                    }
                }
            }

            return p;
        }

        /// <summary>
        /// Tests only the cells strictly between the two endpoints; the endpoints themselves were
        /// already walkable path nodes.
        /// </summary>
        private bool floydCrossAble(point n1, point n2)
        {
            this.lineStart.Set(n1.x, n1.z);
            this.lineEnd.Set(n2.x, n2.z);
            var ret = true;
            var nodes = this.bresenhamNodes(this.lineStart, this.lineEnd);
            for (var i = nodes.Count - 2; i > 0; i--)
            {
                if (this.astar.IsWay((int)nodes[i].x, (int)nodes[i].y, false) == false)
                {
                    ret = false;
                    break;
                }
            }
            // Empties the shared line buffer, so the next bresenhamNodes call starts with an empty
            // list.
            this.put2Pool(nodes);

            return ret;
        }
        private Queue<Vector2> pool = new Queue<Vector2>();
        private List<Vector2> ret = new List<Vector2>();
        private List<Vector2> bresenhamNodes(Vector2 p1, Vector2 p2)
        {
            // When the line is steeper than 45 degrees, x and y are swapped so that the loop
            // always steps one cell along the longer axis, and they are swapped back when points
            // are added.
            var steep = Mathf.Abs(p2.y - p1.y) > Mathf.Abs(p2.x - p1.x);
            int t;
            if (steep)
            {
                t = (int)p1.x; p1.x = p1.y; p1.y = t;
                t = (int)p2.x; p2.x = p2.y; p2.y = t;
            }
            int xstep;
            if (p2.x > p1.x)
            {
                xstep = 1;
            }
            else if (p2.x < p1.x)
            {
                xstep = -1;
            }
            else
            {
                xstep = 0;
            }
            // Rise per one-cell step. When the two points are the same, the loop below never runs
            // and only the two endpoints are added.
            var ystep = (p2.y - p1.y) / Mathf.Abs(p2.x - p1.x);
            var x = p1.x + xstep;
            var y = p1.y + ystep;
            this.put2Pool(this.ret);
            if (steep)
            {
                this.ret.Add(this.getFromPool(p1.y, p1.x));
            }
            else
            {
                this.ret.Add(this.getFromPool(p1.x, p1.y));
            }

            // When y falls between two rows, both the floor and the ceiling cell are added, so
            // every cell the line touches is checked. For example, (0,0) to (3,1) gives (0,0),
            // (1,0), (1,1), (2,0), (2,1), (3,1).
            while (x != p2.x)
            {
                var fy = (int)Mathf.Floor(y);
                var cy = (int)Mathf.Ceil(y);
                if (steep)
                {
                    this.ret.Add(this.getFromPool(fy, x));
                }
                else
                {
                    this.ret.Add(this.getFromPool(x, fy));
                }
                if (fy != cy)
                {
                    if (steep)
                    {
                        this.ret.Add(this.getFromPool(cy, x));
                    }
                    else
                    {
                        this.ret.Add(this.getFromPool(x, cy));
                    }
                }
                x += xstep;
                y += ystep;
            }
            if (steep)
            {
                this.ret.Add(this.getFromPool(p2.y, p2.x));
            }
            else
            {
                this.ret.Add(this.getFromPool(p2.x, p2.y));
            }

            // Returns the shared ret list, which the next call empties.
            return this.ret;
        }

        /// <summary>
        /// Stores the step from n2 to n1 in target, so that the collinear check can compare
        /// directions without allocating.
        /// </summary>
        private void floydVector(point target, point n1, point n2)
        {
            target.x = n1.x - n2.x;
            target.z = n1.z - n2.z;
        }

        private Vector2 getFromPool(float x, float y)
        {
            if (this.pool.Count > 0)
            {
                var p = this.pool.Dequeue();
                p.Set(x, y);
                return p;
            }
            return new Vector2(x, y);
        }

        private void put2Pool(List<Vector2> list)
        {
            while (list.Count > 0)
            {
                var p = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                this.put2Pool(p);
            }
        }
        private void put2Pool(Vector2 p)
        {
            if (this.pool.Contains(p) == false)
            {
                p.Set(0, 0);
                this.pool.Enqueue(p);
            }
        }
    }
}
