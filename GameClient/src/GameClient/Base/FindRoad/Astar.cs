/*
 * Finds paths on a byte grid where a cell value of 0 means walkable. LoadBytes fills mapData from
 * a 4-byte width and height header followed by one byte per cell. The public findpath first moves
 * the start and end onto open cells. It then runs an A* search with open and closed lists of
 * pooled point nodes linked by father. Finally pathMethod chooses how the father chain becomes a
 * flat array of x,z pairs, through FloydPath, OptimizePath or normalPath. The endpoints, lists and
 * pool are instance fields that every call overwrites, so one search has to finish before the next
 * starts.
 */
namespace GameClient.Base.FindRoad
{
    using System;
    using System.Collections.Generic;
    using GameLoader;
    using GameLoader.FileSystem.Utils;
    using UnityEngine;

    public class Astar
    {
        /// <summary>
        /// 地图的宽度(世界坐标)
        /// </summary>
        public int mapWidth;
        /// <summary>
        /// Map height in cells; it is the second index of mapData, in the same way that mapWidth is
        /// the first.
        /// </summary>
        public int mapHeight;
        /// <summary>
        /// Indexed [x, z]; 0 is walkable and any other value counts as blocked in IsWay.
        /// </summary>
        private byte[,] mapData;
        private bool bFly;

        /// <summary>
        /// 寻路耗时统计开始时间
        /// </summary>
        private int beginTime;
        /// <summary>
        /// debug模式用
        /// </summary>
        public int duration;
        /// <summary>
        /// 寻路方式选择，0=Floyd|1=optimize简化路径|2=normal 修正路径|其他=normal 普通寻路
        /// </summary>
        public int pathMethod = 0;
        /// <summary>
        /// isTrace logs how long each stage takes; isTracePath draws the paths with Debug.DrawLine.
        /// </summary>
        public bool isTrace = false;
        public bool isTracePath = false;

        /// <summary>
        /// Reused by each public findpath call, and moved in place when an endpoint lies on or next
        /// to blocked cells.
        /// </summary>
        private point startPoint = new point(0, 0);
        private point endPoint = new point(0, 0);
        private List<point> openList = new List<point>();
        private List<point> closeList = new List<point>();
        /// <summary>
        /// Recycled point nodes. findpath returns all open and closed nodes here before each new
        /// search.
        /// </summary>
        private Queue<point> pool = new Queue<point>();
        private OptimizePath optimizePath;
        private FloydPath floydPath;
        private Vector3 checkPoint = Vector3.zero;
        public Astar()
        {
            // Both helpers keep a reference back to this instance so they can read the node chain
            // and call IsWay.
            this.optimizePath = new OptimizePath(this);
            this.floydPath = new FloydPath(this);
        }

        public void LoadByPath(string filePath)
        {
            this.LoadBytes(FileUtils.LoadByteFile(filePath));
        }

        /// <summary>
        /// Both dimensions are little-endian 16-bit values; for example, header bytes 0x00 0x01
        /// 0x80 0x00 give width 256 and height 128. Cells follow with x as the outer loop, so data
        /// must be at least 4 + width*height bytes long.
        /// </summary>
        public void LoadBytes(byte[] data)
        {
            if (data != null && data.Length > 4)
            {
                var index = 0;
                var widthLow = data[index++];
                var widthHigh = data[index++];
                var heightLow = data[index++];
                var heightHigh = data[index++];
                this.mapWidth = widthLow + (widthHigh << 8);
                this.mapHeight = heightLow + (heightHigh << 8);

                this.mapData = new byte[this.mapWidth, this.mapHeight];
                for (var w = 0; w < this.mapWidth; w++)
                {
                    for (var h = 0; h < this.mapHeight; h++)
                    {
                        this.mapData[w, h] = data[index++];
                    }
                }
            }
            else
            {
                // Null or too-short data only logs a warning; any map loaded earlier stays in
                // place.
                GameLog.instance.Warin("map block is null!");
            }
        }

        /// <summary>
        /// Coordinates are cells: x is the first map index and y is used as z. The result is null
        /// when no path exists or an endpoint stays blocked.
        /// </summary>
        public int[] findpath(int x1, int y1, int x2, int y2)
        {
            this.startPoint.set(x1, y1);
            this.endPoint.set(x2, y2);

            this.findCanMoveFixPoint(this.startPoint);
            this.findCanMoveFixPoint(this.endPoint);

            return this.findpath(this.startPoint, this.endPoint);
        }

        public bool IsWay(float x, float y, bool bFly = false)
        {
            this.bFly = bFly;
            // Rounds world coordinates to the nearest cell before the grid check.
            return this.IsWay(Mathf.RoundToInt(x), Mathf.RoundToInt(y));
        }

        private List<int> fxResult = new List<int>();
        private Vector2 lastDirection = Vector2.zero;
        private Vector2 lastPoint = Vector2.zero;
        private Vector2 nextPoint = Vector2.zero;
        private Vector2 newDirection = Vector2.zero;
        /// <summary>
        /// 路线修正，主要是修正断路和加密路线，让移动看起来更平滑，也可用于优化寻路路径
        /// </summary>
        private List<int> fixPath(List<int> path)
        {
            fxResult.Clear();
            lastDirection.Set(0, 0);
            lastPoint.Set(0, 0);
            nextPoint.Set(0, 0);
            newDirection.Set(0, 0);

            // The input is a flat list of x,z pairs, so len counts points.
            var len = path.Count / 2;
            for (var i = 0; i < len; i++)
            {
                nextPoint.x = path[i * 2];
                nextPoint.y = path[i * 2 + 1];
                // The first point is always kept, because lastPoint is still zero at that moment.
                if (lastPoint == Vector2.zero)
                {
                    fxResult.Add((int)nextPoint.x);
                    fxResult.Add((int)nextPoint.y);
                }
                else
                {
                    newDirection.Set(nextPoint.x - lastPoint.x, nextPoint.y - lastPoint.y);
                    // A point is kept when the step into it differs from the last recorded step.
                    // For example, (1,1),(2,1),(3,1),(4,1) becomes (1,1),(2,1),(4,1): (3,1)
                    // repeats the step (1,0) and is dropped, and (4,1) is kept only because it is
                    // the last point.
                    if (newDirection != lastDirection)
                    {
                        fxResult.Add((int)nextPoint.x);
                        fxResult.Add((int)nextPoint.y);
                        lastDirection.Set(newDirection.x, newDirection.y);
                    }
                    else if (len - 1 == i)
                    {
                        fxResult.Add((int)nextPoint.x);
                        fxResult.Add((int)nextPoint.y);
                    }
                }
                lastPoint.Set(nextPoint.x, nextPoint.y);
            }
            // Returns the shared fxResult list, which the next call overwrites; normalPath copies
            // it with ToArray.
            return fxResult;
        }

        /// <summary>
        /// 随机找一个最近的靠近障碍点
        /// </summary>
        private void findCanMoveFixPoint(point fxPoint, int stack = 0)
        {
            if (stack > 3)
            {
                return;
            }

            // A point needs moving when its cell is blocked or when at least 7 of its 8 neighbours
            // are blocked. Depths 0 to 3 each allow one move, so a point moves at most four times.
            if (this.IsWay(fxPoint.x, fxPoint.z) == false || this.IsAroundByBlock(fxPoint.x, fxPoint.z) == true)
            {
                // If no walkable cell is found, the point is moved to (0,0).
                var resultv3 = this.checkCanMovePointAround(fxPoint.x, fxPoint.z);
                fxPoint.x = (int)resultv3.x;
                fxPoint.z = (int)resultv3.z;
                this.findCanMoveFixPoint(fxPoint, stack = stack + 1);
            }
        }

        /// <summary>
        /// 找到目标周围可以行走的点
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="largeRangeSearch"></param>
        /// <returns></returns>
        private Vector3 checkCanMovePointAround(float x, float y, bool largeRangeSearch = false)
        {
            var tx = (int)x;
            var ty = (int)y;
            // Tests up to 10 rings out, or 30 when largeRangeSearch is true.
            var searchRange = largeRangeSearch == false ? 10 : 30;

            for (var i = 1; i <= searchRange; ++i)
            {
                // Only the 8 directions in roundPointOffsets are tried, each scaled by the ring
                // distance. From (5,5), ring 1 tests (5,6), (5,4), (6,5) and so on, and ring 2
                // starts at (5,7). The first open cell in that order wins.
                for (var j = 0; j < point.roundPointOffsets.Count; ++j)
                {
                    var pOffset = point.roundPointOffsets[j];
                    var testX = tx + pOffset.x * i;
                    var testY = ty + pOffset.z * i;
                    if (this.IsWay(testX, testY))
                    {
                        this.checkPoint.Set(testX, 0, testY);
                        return this.checkPoint;
                    }
                }
            }
            this.checkPoint.Set(0, 0, 0);
            return this.checkPoint;
        }

        /// <summary>
        /// 是否超出边界
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        private bool OutOfRange(int x, int z)
        {
            // Cells outside the map are treated as blocked by IsWay, so searches never index past
            // mapData.
            return x < 0 || x >= this.mapWidth || z < 0 || z >= this.mapHeight;
        }

        private void CheckStartPoint(int x1, int y1, int index)
        {
            var bfound = false;

            if (bfound == false && this.mapData[x1 + index + 1, y1] == 0)
            {
                this.mapData[x1 + index, y1] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1 + index + 1, y1 + index + 1] == 0)
            {
                this.mapData[x1 + index, y1 + index] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1, y1 + index + 1] == 0)
            {
                this.mapData[x1, y1 + index] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1 - index - 1, y1] == 0)
            {
                this.mapData[x1 - index, y1] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1, y1 - index - 1] == 0)
            {
                this.mapData[x1, y1 - index] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1 - index - 1, y1 - index - 1] == 0)
            {
                this.mapData[x1 - index, y1 - index] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1 + index + 1, y1 - index - 1] == 0)
            {
                this.mapData[x1 + index, y1 - index] = 0;
                bfound = true;
            }

            if (bfound == false && this.mapData[x1 - index - 1, y1 + index + 1] == 0)
            {
                this.mapData[x1 - index, y1 + index] = 0;
                bfound = true;
            }

            if (bfound == false && index != 2)
            {
                this.CheckStartPoint(x1, y1, 2);
            }
        }

        private bool IsWay(int x, int z)
        {
            if (this.OutOfRange(x, z) == true)
            {
                return false;
            }
            // Only the exact value 0 is walkable.
            return this.mapData[x, z] == 0;
        }

        /// <summary>
        /// Counts the 8 neighbours that are not walkable, with off-map cells counted as blocked. A
        /// true result means at most one neighbour is open; for example, corner cell (0,0) already
        /// has 5 off-map neighbours, so two more blocked cells make it true.
        /// </summary>
        private bool IsAroundByBlock(int x, int z)
        {
            var blockCount = 0;
            for (var i = 0; i < point.roundPointOffsets.Count; i++)
            {
                var pOffset = point.roundPointOffsets[i];
                var pTestX = x + pOffset.x;
                var pTestZ = z + pOffset.z;
                if (this.IsWay(pTestX, pTestZ) == false)
                {
                    ++blockCount;
                }
            }
            return blockCount >= 7;
        }

        private point get_targetmin()
        {
            point _pMin = null;
            // A linear scan for the lowest F = G + H. The strict comparison keeps the earliest
            // node in openList when two nodes tie.
            for (var i = 0; i < this.openList.Count; ++i)
            {
                var p0 = this.openList[i];
                if (_pMin == null || _pMin.G + _pMin.H > p0.G + p0.H)
                {
                    _pMin = p0;
                }
            }
            return _pMin;
        }
        private int get_Gvalue(point p)
        {
            if (p.father == null)
            {
                return 0;
            }
            else
            {
                // A step that shares an x or z with its father costs 10; a diagonal step costs 14,
                // which is about 10 times the square root of 2. The start node has no father and
                // costs 0.
                if (p.x == p.father.x || p.z == p.father.z)
                {
                    return p.father.G + 10;
                }
                else
                {
                    return p.father.G + 14;
                }
            }
        }

        private int get_Hvalue(point p, point pb)
        {
            // Manhattan distance scaled by 10 to match the step costs; from (0,0) to (3,4) this
            // gives 70.
            return (Math.Abs((p.x - pb.x)) + Math.Abs((p.z - pb.z))) * 10;
        }

        private bool openlist_member(int x, int y)
        {
            for (var i = 0; i < this.openList.Count; ++i)
            {
                var p = this.openList[i];
                if (p.x == x && p.z == y)
                {
                    return true;
                }
            }
            return false;
        }
        private bool closelist_member(int x, int y)
        {
            for (var i = 0; i < this.closeList.Count; ++i)
            {
                var p = this.closeList[i];
                if (p.x == x && p.z == y)
                {
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Searches only the open list. FloydPath and normalPath rely on the end node still being
        /// there, since the search stops as soon as it is added.
        /// </summary>
        internal point get_object(int x, int y)
        {
            for (var i = 0; i < this.openList.Count; ++i)
            {
                var p = this.openList[i];
                if (p.x == x && p.z == y)
                {
                    return p;
                }
            }
            return null;
        }

        private void check(point p0, point pa, ref point pb)
        {
            // Visits the 8 cells around p0. A diagonal cell is judged only by its own value, so
            // the path can pass diagonally between two blocked orthogonal cells.
            for (var x = p0.x - 1; x <= (p0.x + 1); ++x)
            {
                for (var y = p0.z - 1; y <= (p0.z + 1); ++y)
                {
                    if (x != p0.x || y != p0.z)
                    {
                        if (this.IsWay(x, y) && !closelist_member(x, y))
                        {
                            if (openlist_member(x, y))
                            {
                                //修正G值(如有)
                                var p = this.get_object(x, y);
                                var g = 0;
                                if ((p0.x == p.x || p0.z == p.z))
                                {
                                    g = p0.G + 10;
                                }
                                else
                                {
                                    g = p0.G + 14;
                                }
                                // Relaxation: a cheaper route through p0 moves the node's father
                                // to p0. H stays as it was, because the target has not changed.
                                if (g < p.G)
                                {
                                    p.father = p0;
                                    p.G = g;
                                }
                            }
                            else
                            {
                                //加入新点
                                var p = this.getFromPool(x, y);
                                p.x = x;
                                p.z = y;
                                p.father = p0;
                                // G must be computed after father is set, because get_Gvalue reads
                                // the father's G and position.
                                p.G = get_Gvalue(p);
                                p.H = get_Hvalue(p, pb);
                                this.openList.Add(p);
                            }
                        }
                    }
                }
            }
        }

        private int[] findpath(point startPoint, point endPoint)
        {
            // The endpoints are checked again here, because the relocation in findCanMoveFixPoint
            // may have failed to find an open cell.
            if (this.IsWay(startPoint.x, startPoint.z) == false || this.IsWay(endPoint.x, endPoint.z) == false)
            {
                return null;
            }

            if (this.IsAroundByBlock(startPoint.x, startPoint.z) || this.IsAroundByBlock(endPoint.x, endPoint.z))
            {
                return null;
            }

            // Puts every node from the previous search back into the pool before the lists are
            // reused.
            this.put2Pool(this.openList);
            this.put2Pool(this.closeList);

            // The start node comes from the pool with no father, so its G is 0, and its H is left
            // at 0.
            this.openList.Add(this.getFromPool(startPoint.x, startPoint.z));
            //3:寻路计算
            if (this.isTrace)
                this.beginTime = System.Environment.TickCount;
            // Each pass moves the cheapest open node to the closed list and expands it. The search
            // ends once the end cell enters the open list; if the open list runs empty first,
            // get_targetmin returns null and the method reports no path.
            while (openlist_member(endPoint.x, endPoint.z) == false || this.openList.Count == 0)
            {
                var pMin = this.get_targetmin();
                if (pMin == null)
                {
                    return null;
                }

                this.openList.Remove(pMin);
                this.closeList.Add(pMin);
                this.check(pMin, startPoint, ref endPoint);
            }
            if (pathMethod == 0)
            {
                return this.floydPath.floydPath(startPoint, endPoint, this.beginTime);
            }
            else if (pathMethod == 1)
            {
                return this.optimizePath.optimizePath(startPoint, endPoint, this.beginTime);
            }
            else if (pathMethod == 2)
            {
                return this.normalPath(startPoint, endPoint, true);
            }
            else
            {
                return this.normalPath(startPoint, endPoint, false);
            }
        }
        private List<int> result = new List<int>();
        private int[] normalPath(point ps, point pd, bool isFxPath = false)
        {
            this.result.Clear();
            // The end node is read from the open list. Inserting each father at index 0 leaves the
            // result ordered from start to end as x,z pairs.
            var p = this.get_object(pd.x, pd.z);
            this.result.Insert(0, pd.z);
            this.result.Insert(0, pd.x);
            while (p.father != null)
            {
                p = p.father;
                this.result.Insert(0, p.z);
                this.result.Insert(0, p.x);
            }

            if (this.isTrace)
            {
                this.printPathList(this.result, Color.black);
                GameLog.instance.Info(string.Format("1--normalPath [{0},{1}]  [{2},{3}] len={4} cost={5}ms", startPoint.x, startPoint.z, endPoint.x, endPoint.z, this.result.Count / 2, System.Environment.TickCount - this.beginTime));
                this.beginTime = System.Environment.TickCount;
            }

            var lResult = this.result;
            if (isFxPath)
            {
                lResult = this.fixPath(this.result);
                if (this.isTrace)
                {
                    this.printPathList(lResult, Color.red);
                    GameLog.instance.Info(string.Format("2--normalPath [{0},{1}]  [{2},{3}] len={4} cost={5}ms", startPoint.x, startPoint.z, endPoint.x, endPoint.z, lResult.Count / 2, System.Environment.TickCount - this.beginTime));
                }
            }

            // Copies the result out so the caller's array stays valid after the shared lists are
            // reused.
            return lResult.ToArray();

        }

        #region 对象池，节省占用内存
        private point getFromPool(int x, int y)
        {
            if (this.pool.Count > 0)
            {
                // A recycled node is reset so that no cost or father from an earlier search
                // carries over.
                var p = this.pool.Dequeue();
                p.reset(0, 0, 0, 0, null);
                p.set(x, y);
                return p;
            }
            return new point(x, y);
        }

        private void put2Pool(List<point> list)
        {
            point p = null;
            while (list.Count > 0)
            {
                p = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                this.put2Pool(p);
            }
        }
        private void put2Pool(point p)
        {
            // The Contains check keeps a node from being queued twice, which would let two
            // searches share one node.
            if (p != null && this.pool.Contains(p) == false)
            {
                p.reset(0, 0, 0, 0, null);
                this.pool.Enqueue(p);
            }
        }
        #endregion

        /// <summary>
        /// Draws the path in the scene view at height 14 for duration seconds, and only when
        /// isTracePath is set.
        /// </summary>
        internal void printPathList(List<point> pathList, Color color)
        {
            if (this.isTracePath == false)
                return;

            for (var i = 0; i < pathList.Count; ++i)
            {
                if (i > 0)
                {
                    this.v1.Set(pathList[i - 1].x, 14, pathList[i - 1].z);
                    this.v2.Set(pathList[i].x, 14, pathList[i].z);
                    Debug.DrawLine(this.v1, this.v2, color, this.duration);
                }
            }
        }
        /// <summary>
        /// Draws segments between consecutive x,z pairs.
        /// </summary>
        internal void printPathList(List<int> pathList, Color color)
        {
            if (this.isTracePath == false)
                return;

            var len = pathList.Count;
            for (var i = 2; i < len - 1; i += 2)
            {
                if (i > 0)
                {
                    this.v1.Set(pathList[i - 2], 8, pathList[i - 1]);
                    this.v2.Set(pathList[i], 8, pathList[i + 1]);
                    Debug.DrawLine(this.v1, this.v2, color, this.duration);
                }
            }
        }
        Vector3 v1 = Vector3.zero;
        Vector3 v2 = Vector3.zero;
        /// <summary>
        /// Outlines each blocked cell as a unit square centred on its integer coordinates, at
        /// height h, for 10 seconds. mapData must already be loaded.
        /// </summary>
        public void DrawBlockMap(float h)
        {
            Vector3 p1 = new Vector3(0f, h, 0f);
            Vector3 p2 = new Vector3(0f, h, 0f);
            for (int x = this.mapData.GetLowerBound(0); x <= this.mapData.GetUpperBound(0); x++)
            {
                for (int z = this.mapData.GetLowerBound(1); z <= this.mapData.GetUpperBound(1); z++)
                {
                    byte v = this.mapData[x, z];
                    if (v > 0)
                    {
                        p1.x = x - 0.5f;
                        p1.z = z - 0.5f;

                        p2.x = x + 0.5f;
                        p2.z = z - 0.5f;
                        Debug.DrawLine(p1, p2, Color.blue, 10f);

                        p1.x = x - 0.5f;
                        p1.z = z + 0.5f;

                        p2.x = x + 0.5f;
                        p2.z = z + 0.5f;
                        Debug.DrawLine(p1, p2, Color.blue, 10f);

                        p1.x = x - 0.5f;
                        p1.z = z + 0.5f;

                        p2.x = x - 0.5f;
                        p2.z = z - 0.5f;
                        Debug.DrawLine(p1, p2, Color.blue, 10f);

                        p1.x = x + 0.5f;
                        p1.z = z + 0.5f;

                        p2.x = x + 0.5f;
                        p2.z = z - 0.5f;
                        Debug.DrawLine(p1, p2, Color.blue, 10f);
                    }
                }
            }
        }
    }
}
