/*
 * Turns an A* result into a shorter list of turning points, so a walker can cross open ground in
 * straight lines instead of stepping cell by cell. The public optimizePath rebuilds the full cell
 * path from the father links of the end node held by astar. The private overload then walks that
 * path and keeps a cell only where the straight segment from the last kept cell no longer reaches
 * the next one. diagonalFind supplies the cells each segment crosses, and the Vector2 queue
 * recycles those entries between calls. All lists are fields reused on every call, so one instance
 * serves one search at a time.
 */
using GameLoader;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.Base.FindRoad
{
    /// <summary>
    /// 寻路优化
    /// 1、常规SLG寻路算法（单个点）耗时在3丶4ms，优化存在意义不大
    /// 2、每次格子转向时，人物会短暂停顿后再转到新朝向，直线路径也可以看到人物在切换16格的瞬间有短暂停顿和吸顶感
    /// 3、加一点算法，输出的结果直线不分格，实测输出结果耗时在0丶1ms
    /// 
    ///               　　▲Z 
    ///  4 ┆ 3 ┆ 2       　┊　┊12 ┆13 ┆14 ┆15
    /// ┈┈┈╬┈┈┈╬┈┈┈ 　　┈┈╬┈┈╬┈┈╬┈┈╬┈┈
    ///     ┊ 8 ┊ 　　       ┊8 ┆ 9 ┆10 ┆11 
    /// ┈┈┈╬┈┈┈╬┈┈┈    ┈┈╬┈┈╬┈┈╬┈┈╬┈┈  
    ///     ┊ 7 ┊ 　　      ┊ 4 ┊ 5 ┊ 6 ┊ 7 
    /// ┈┈┈╬┈┈┈╬┈┈┈     ┈┈╬┈┈╬┈┈╬┈┈╬┈┈ 
    ///─1───O   ┊    ──R0──┴──1──┴──2──┴──3──▶X 
    /// ┈┈┈╬┈┈┈╬┈┈┈    
    ///     ┊ 6 ┊ 　　
    /// ┈┈┈╬┈┈┈╬┈┈┈ 　　
    ///     ┊ 5 ┊ 
    /// ┈┈┈╬┈┈┈╬┈┈┈
    ///      
    /// </summary>
    class OptimizePath
    {
        private Astar astar;
        /// <summary>
        /// Flattened x, z pairs from the last call; it is cleared each time and copied out by
        /// ToArray.
        /// </summary>
        private List<int> result = new List<int>();
        private List<point> pathList = new List<point>();
        private List<point> tempPath = new List<point>();
        /// <summary>
        /// Filled by diagonalFind and returned directly, so its contents hold only until the next
        /// diagonalFind call.
        /// </summary>
        private List<Vector2> diagonalList = new List<Vector2>();
        //Vecot2对象池，减少垃圾信息引发的资源抖动
        private Queue<Vector2> pool = new Queue<Vector2>();

        public OptimizePath(Astar astar)
        {
            this.astar = astar;
        }

        /// <summary>
        /// 优化寻路
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="beginTime"></param>
        /// <returns></returns>
        public int[] optimizePath(point startPoint, point endPoint, int beginTime)
        {
            //单个目的地，进行优化寻路
            pathList.Clear();
            // The end node's father links lead back to the start, and inserting each node at index
            // 0 leaves pathList ordered from start to end.
            point end_point = astar.get_object(endPoint.x, endPoint.z);
            //数值路径中插入终点坐标，将一条确定的路径存储下来
            pathList.Insert(0, end_point);
            while (end_point.father != null)
            {
                end_point = end_point.father;
                pathList.Insert(0, end_point);
            }
            if (astar.isTrace)
            {
                astar.printPathList(pathList, Color.black);
                GameLoader.GameLog.instance.Info(string.Format("findPath [{0},{1}]  [{2},{3}] len={4} cost={5}ms", startPoint.x, startPoint.z, endPoint.x, endPoint.z, pathList.Count, Environment.TickCount - beginTime));
                // Resetting beginTime makes the second log measure only the optimisation step.
                beginTime = Environment.TickCount;
            }
            //实时优化玩家输入的点击位置，减少数据量
            result.Clear();
            List<point> optimizeResult = optimizePath(pathList);
            int len = optimizeResult.Count;
            // Points are flattened in order as x then z, so kept points (2,3) and (7,3) give [2,
            // 3, 7, 3].
            for (int i = 0; i < len; i++)
            {
                result.Add(optimizeResult[i].x);
                result.Add(optimizeResult[i].z);
            }
            if (astar.isTrace)
            {
                astar.printPathList(optimizeResult, Color.red);
                GameLoader.GameLog.instance.Info(string.Format("optimizePath [{0},{1}]  [{2},{3}] len={4} cost={5}ms", startPoint.x, startPoint.z, endPoint.x, endPoint.z, optimizeResult.Count, Environment.TickCount - beginTime));
            }
            return result.ToArray();
        }

        /// <summary>
        /// 优化数值路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<point> optimizePath(List<point> path)
        {
            tempPath.Clear();
            //无法寻路，或者就在身边，直接返回
            if (path == null || path.Count < 1)
            {
                return tempPath;
            }
            int iLen = 0;
            bool isWay = true;
            int totalLen = path.Count;
            // start_object is the anchor: the last kept point from which straight segments are
            // tested.
            point start_object = path[0];
            List<Vector2> diagonalList = null;
            //第一个点是角色当前位置，必然不可以被寻路，所以从角色下一个位置开始寻路判断
            tempPath.Add(path[0]);
            // For each later cell, the loop checks whether the line from the anchor crosses only
            // walkable cells. When it does not, the previous cell, which the anchor could still
            // reach, is kept and becomes the new anchor. For example, with path A, B, C, D, where
            // A to D is blocked but A to C is clear, the output is A, C, D.
            for (int i = 1; i < totalLen; i++)
            {
                //当前点的坐标和下一个点的坐标之间的斜线是否可以寻路 当前斜线的顶点坐标集合
                diagonalList = diagonalFind(start_object, path[i]);
                iLen = diagonalList.Count;
                isWay = true;
                for (int j = 0; j < iLen; j++)
                {
                    if (!astar.IsWay(diagonalList[j].x, diagonalList[j].y, false))
                    {
                        isWay = false;
                        break;
                    }
                }
                //斜线不可以寻路，保留原路径 
                if (!isWay && i > 1)
                {
                    start_object = path[i - 1];
                    tempPath.Add(path[i - 1]);
                }
            }
            // The last cell is always added, so a one-cell path comes back as that cell twice.
            tempPath.Add(path[totalLen - 1]);
            return tempPath;
        }

        /// <summary>
        /// 获取斜线上的坐标集合
        /// </summary>
        /// <param name="start_point">起始x,z坐标</param>
        /// <param name="end_point">终点x,z坐标</param>
        /// <returns>斜线上顶点的坐标用来判断寻路</returns>
        private List<Vector2> diagonalFind(point start_point, point end_point)
        {
            int x_width = 0;
            int z_width = 0;
            int x = 0;
            int z = 0;
            float z_now = 0;
            float z_new = 0;
            int change_width = 0;

            // The previous segment's cells go back to the pool first, so the returned list holds
            // only this segment.
            put2Pool(diagonalList);

            //斜线判断 1：从左下到右上

            //false  2：从左上到右下
            bool slashDirection = start_point.x < end_point.x == start_point.z < end_point.z;

            //按长度最小的算代价，斜线一边减少，另一边相对增加，两边收益差不多
            if (start_point.x < end_point.x)
            {
                x = start_point.x;
                z = start_point.z;
                x_width = end_point.x - x;
                z_width = Mathf.Abs(end_point.z - z);
            }
            else
            {
                x = end_point.x;
                z = end_point.z;
                x_width = start_point.x - x;
                z_width = Mathf.Abs(start_point.z - z);
            }

            //判断X轴的长度和Z轴的长度
            if (x_width == z_width)
            {
                // On an exact 45-degree line, each diagonal cell is checked together with its left
                // and right neighbours in the same row. A rising line of width 2 from (0,0) checks
                // (0,0), (1,0), (1,1), (0,1), (2,1), (2,2) and (1,2).
                for (int i = 0; i <= x_width; i++)
                {
                    //中间线上的坐标
                    diagonalList.Add(!slashDirection
                        ? getFromPool(x + i, z - i)
                        : getFromPool(x + i, z + i));
                    //下面的坐标
                    if (i > 0)
                        diagonalList.Add(!slashDirection
                            ? getFromPool(x + i - 1, z - i)
                            : getFromPool(x + i - 1, z + i));
                    //上面的坐标
                    if (i < x_width)
                        diagonalList.Add(!slashDirection
                            ? getFromPool(x + i + 1, z - i)
                            : getFromPool(x + i + 1, z + i));
                }
            }
            else if (x_width > z_width)
            {
                //X轴长度大于Z轴
                float width = z_width / (float)x_width;
                diagonalList.Add(getFromPool(x, z));   //添加起点
                //X轴上循环
                for (int i = 1; i <= x_width; i++)
                {
                    // z_now and z_new are the line's z offset at the left and right edges of
                    // column i, and change_width is the row currently occupied. A column whose
                    // edges fall in different rows gets both cells. With x_width 4 and z_width 1
                    // the slope is 0.25, and column 2 has edges at 0.375 and 0.625. The walk
                    // therefore yields (0,0), (1,0), (2,0), (2,1), (3,1), (4,1).
                    z_now = (i - 0.5f) * width;
                    z_new = (i + 0.5f) * width;
                    //处于顶点坐标
                    bool isNow = z_now > (change_width - 0.5f) && z_now < (change_width + 0.5f);
                    bool isNew = z_new > (change_width - 0.5f) && z_new < (change_width + 0.5f);
                    if (isNow || isNew)
                    {
                        diagonalList.Add(!slashDirection
                            ? getFromPool(x + i, z - change_width)
                            : getFromPool(x + i, z + change_width));
                        //新的顶点大于顶点值,
                        if (!isNew)
                        {
                            change_width++;
                            diagonalList.Add(!slashDirection
                                ? getFromPool(x + i, z - change_width)
                                : getFromPool(x + i, z + change_width));
                        }
                    }
                }
            }
            else if (x_width < z_width)
            {
                //Z轴长度大于X轴
                float width = x_width / (float)z_width;
                diagonalList.Add(getFromPool(x, z));
                //Z轴上循环
                for (int i = 1; i <= z_width; i++)
                {
                    // This is the same walk with the axes swapped: i steps along z and
                    // change_width counts the x offset, although the variables keep their z names.
                    z_now = (i - 0.5f) * width;
                    z_new = (i + 0.5f) * width;
                    //处于顶点坐标
                    bool isNow = z_now > (change_width - 0.5f) && z_now < (change_width + 0.5f);
                    bool isNew = z_new > (change_width - 0.5f) && z_new < (change_width + 0.5f);
                    if (isNow || isNew)
                    {
                        diagonalList.Add(!slashDirection
                            ? getFromPool(x + change_width, z - i)
                            : getFromPool(x + change_width, z + i));
                        //新的顶点大于顶点值,
                        if (!isNew)
                        {
                            change_width++;
                            diagonalList.Add(!slashDirection
                                ? getFromPool(x + change_width, z - i)
                                : getFromPool(x + change_width, z + i));
                        }
                    }
                }
            }
            return diagonalList;
        }

        private Vector2 getFromPool(float x, float y)
        {
            // A queued Vector2 is reused and set to (x, y) when one is available; otherwise a new
            // one is made.
            if (pool.Count > 0)
            {
                Vector2 vector = pool.Dequeue();
                vector.Set(x, y);
                return vector;
            }
            return new Vector2(x, y);
        }

        private void put2Pool(List<Vector2> list)
        {
            while (list.Count > 0)
            {
                Vector2 vector = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                put2Pool(vector);
            }
        }

        private void put2Pool(Vector2 p)
        {
            // An entry whose value equals one already queued is skipped; otherwise it is zeroed
            // and queued.
            if (!pool.Contains(p))
            {
                p.Set(0, 0);
                pool.Enqueue(p);
            }
        }
    }
}
