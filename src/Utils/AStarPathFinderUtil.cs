/*
 * Finds grid paths between block indexes with an A* search. LoadMapInfo, which needs BlockUtil
 * loaded, builds one shared node per block and marks blocks of the listed types unreachable.
 * FindPath reuses those nodes: each round it takes the open node with the lowest F, closes it, and
 * opens or relaxes its neighbors until the end is opened. The route is then read back through
 * Parent links from the end and returned from start to end, either whole or cut down to turning
 * blocks. Straight steps cost 10 and diagonal ones about 14.
 */
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// One search node per block. F is the step cost so far, G, plus the estimate, H. CompareTo
    /// orders nodes by F alone and throws NullReferenceException if the other object isn't an
    /// AStarNode.
    /// </summary>
    public class AStarNode : System.IComparable
    {
        public string BlockIndex;
        public bool IsReachable;
        public int F { get { return G + H; } }
        public int G;
        public int H;
        public AStarNode Parent;
        /// <summary>
        /// Direction from this node toward its parent, so it points back along the path.
        /// </summary>
        public Direction ParentDirection;
        public AStarNode(string blockIndex, bool isReachable)
        {
            BlockIndex = blockIndex;
            IsReachable = isReachable;
        }
        /// <summary>
        /// Builds the comparison sentinel in getMinNode.
        /// </summary>
        public AStarNode(int g, int h)
        {
            G = g; H = h;
        }
        public int CompareTo(object obj)
        {
            AStarNode node = obj as AStarNode;
            if (this.F < node.F) { return -1; }
            else if (this.F > node.F) { return 1; }
            else { return 0; }
        }
            
    }

    public class AStarPathFinderUtil : Singleton<AStarPathFinderUtil>
    {
        private Dictionary<string, AStarNode> m_BlockIndexToAStarNodeMap;
        private HeuristicFunctionType m_HeuristicFunctionType;
        private HashSet<BlockType> m_UnReachableBlockTypes;
        private BlockUtil m_BlockUtil;
        private int m_StraightCost;
        private int m_DiagCost;

        /// <summary>
        /// Ground units can't enter these block types, while drones ignore the list. The diagonal
        /// cost of 14 is 10 times the square root of 2, rounded.
        /// </summary>
        public AStarPathFinderUtil()
        {
            m_BlockIndexToAStarNodeMap = new Dictionary<string, AStarNode>();
            HashSet<BlockType> unReachableBlockTypes = new HashSet<BlockType>();
            unReachableBlockTypes.Add(BlockType.Invalid);
            unReachableBlockTypes.Add(BlockType.High);
            unReachableBlockTypes.Add(BlockType.HighForbidden);
            unReachableBlockTypes.Add(BlockType.DroneStart);
            unReachableBlockTypes.Add(BlockType.ShockDevice);
            m_UnReachableBlockTypes = unReachableBlockTypes;
            m_StraightCost = 10;
            m_DiagCost = 14;
        }


        public void LoadMapInfo(Map map, HeuristicFunctionType heuristicFunctionType)
        {
            m_HeuristicFunctionType = heuristicFunctionType;
            m_BlockUtil = BlockUtil.GetInstance();
            m_BlockIndexToAStarNodeMap.Clear();
            foreach (string blockIndex in  map.BlockIndexToBlockMap.Keys)
            {
                bool isReachable = m_UnReachableBlockTypes.Contains(map.BlockIndexToBlockMap[blockIndex].Type) ? false: true;
                // Keys come from the map's own dictionary, so Add sees no duplicates.
                m_BlockIndexToAStarNodeMap.Add(blockIndex, new AStarNode(blockIndex, isReachable));
            }
        }

        private AStarNode getMinNode(List<AStarNode> nodeList)
        {
            // The sentinel has F 2000, so only nodes below that can be chosen; if every F is 2000
            // or more the result is null. The strict comparison keeps the first of equal nodes.
            AStarNode candidateNode = new AStarNode(1000, 1000);
            AStarNode resNode = null;
            foreach (AStarNode node in nodeList)
            {
                if(node.CompareTo(candidateNode)<0)
                {
                    resNode = node;
                    candidateNode = node;
                }
            }
            return resNode;
        }

        /// <summary>
        /// Add a valid Node into res.
        /// </summary>
        /// <param name="res">the Node list being accessed</param>
        /// <param name="blockIndex">new block index being accessed</param>
        /// <param name="isDrone">for flying enemy</param>
        /// <returns>whether need to look further</returns>
        private bool addToRes(List<AStarNode> res, string blockIndex, bool isDrone)
        {
            // Drones may enter any valid block; other units also need IsReachable. Returning false
            // means the neighbor was added.
            if(isDrone)
            {
                if (m_BlockUtil.IsBlockIndexValid(blockIndex))
                {
                    res.Add(m_BlockIndexToAStarNodeMap[blockIndex]);
                    return false;
                }
            }
            else
            {
                if (m_BlockUtil.IsBlockIndexValid(blockIndex) && m_BlockIndexToAStarNodeMap[blockIndex].IsReachable)
                {
                    res.Add(m_BlockIndexToAStarNodeMap[blockIndex]);
                    return false;
                }
            }
            return true;
        }

        private List<AStarNode> getSurroundNodes(AStarNode currentNode, bool isDrone)
        {
            List<AStarNode> resNodes = new List<AStarNode>();
            var blockIndex = currentNode.BlockIndex;
            // A positive vertical offset moves the row letter up by one, so this is the block
            // above.
            bool up = addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, 0, 1), isDrone);
            bool down = addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, 0, -1), isDrone);
            bool left = addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, -1, 0), isDrone);
            bool right = addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, 1, 0), isDrone);
            // A diagonal is tried only when both straight neighbors beside it were added, so a
            // path never cuts the corner of a blocked or invalid block; for example, a blocked
            // upper neighbor rules out both up-left and up-right.
            if (!up && !left) { addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, -1, 1), isDrone); }
            if (!right && !up) { addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, 1, 1), isDrone); }
            if (!right && !down) { addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, 1, -1), isDrone); }
            if (!left && !down) { addToRes(resNodes, m_BlockUtil.GetBlockIndex(blockIndex, -1, -1), isDrone); }
            return resNodes;
        }

        private void nodeFilter(List<AStarNode> surroundNodes, List<AStarNode> closeList)
        {
            foreach (AStarNode node in closeList)
            {
                // Contains compares references, which works because every search uses the same
                // shared node objects.
                if (surroundNodes.Contains(node))
                {
                    surroundNodes.Remove(node);
                }
            }
        }

        private int getG(AStarNode currentNode, AStarNode parentNode)
        {
            // The step cost is the Euclidean distance times 10, which is 10 for a straight step
            // and 14 for a diagonal one (10 times 1.414, rounded), added to the parent's G.
            return parentNode == null ? 0 : m_BlockUtil.GetEuclidianDistance(currentNode.BlockIndex, parentNode.BlockIndex, m_StraightCost) + parentNode.G;
        }

        private int getH(AStarNode currentNode, AStarNode endNode)
        {
            var currentIndex = currentNode.BlockIndex;
            var endIndex = endNode.BlockIndex;
            if(m_HeuristicFunctionType == HeuristicFunctionType.Manhattan)
            {
                return m_BlockUtil.GetManhattanDistance(currentIndex, endIndex, m_StraightCost);
            }
            else if (m_HeuristicFunctionType == HeuristicFunctionType.Euclidian)
            {
                return m_BlockUtil.GetEuclidianDistance(currentIndex, endIndex, m_StraightCost);
            }
            else if (m_HeuristicFunctionType == HeuristicFunctionType.Diagonal)
            {
                return m_BlockUtil.GetDiagonalDistance(currentIndex, endIndex, m_StraightCost, m_DiagCost);
            }
            // A heuristic type not handled above gives an estimate of -1.
            return -1;
        }
        
        /// <summary>
        /// Returns the path from start to end, or an empty list if the end can't be reached. Search
        /// stops as soon as the end enters the open list, so the route is not guaranteed to be the
        /// shortest.
        /// </summary>
        public List<string> FindPath(string start, string end, bool isDrone, bool isOnlyJumpPoint)
        {
            List<AStarNode> openList = new List<AStarNode>();
            List<AStarNode> closeList = new List<AStarNode>();
            // G, H and Parent remain on shared nodes from earlier calls; every node but the start
            // gets new ones when it is opened, and the start's are cleared here.
            AStarNode startNode = m_BlockIndexToAStarNodeMap[start];
            AStarNode endNode = m_BlockIndexToAStarNodeMap[end];
            startNode.Parent = null;
            startNode.G = 0;

            // Path blocks stack
            Stack<string> blocksForward = new Stack<string>();
            Stack<Direction> directionForward = new Stack<Direction>();
            List<string> blocksBackwardList = new List<string>();

            openList.Add(startNode);
            while(openList.Count > 0)
            {
                var minNode = getMinNode(openList);
                openList.Remove(minNode);
                closeList.Add(minNode);
                var surroundNodes = getSurroundNodes(minNode, isDrone);
                nodeFilter(surroundNodes, closeList);
                foreach (AStarNode node in surroundNodes)
                {
                    // A node that is already open takes the current node as its parent only when
                    // that gives it a lower G.
                    if (openList.Contains(node))
                    {
                        int g = getG(node, minNode);
                        if (g < node.G)
                        {
                            node.Parent = minNode;
                            node.ParentDirection = m_BlockUtil.GetDirection(node.BlockIndex, minNode.BlockIndex);
                            node.G = g;
                        }
                    }
                    else
                    {
                        // Newly reached nodes are scored against the end node and opened.
                        node.Parent = minNode;
                        node.ParentDirection = m_BlockUtil.GetDirection(node.BlockIndex, minNode.BlockIndex);
                        node.G = getG(node, node.Parent);
                        node.H = getH(node, endNode);
                        openList.Add(node);
                    }
                }
                if (openList.Contains(endNode)) { break; }
            }
            // An end that the search never opened can't be reached: there is no path.
            if (endNode != startNode && !openList.Contains(endNode)) { return blocksBackwardList; }

            // Construct forward block stack
            for (AStarNode node = endNode; node != null; node = node.Parent)
            {
                blocksForward.Push(node.BlockIndex);
                directionForward.Push(node.ParentDirection);
            }

            // Jump-point mode keeps only blocks where the direction changes, plus the final block;
            // a path of one block is kept as it is.
            if(isOnlyJumpPoint && blocksForward.Count > 1)
            {
                string blockLast = blocksForward.Pop();
                Direction directionLast = directionForward.Pop();
                while (blocksForward.Count != 1)
                {
                    Direction tryDirection = directionForward.Pop();
                    if (directionLast != tryDirection) { blocksBackwardList.Add(blockLast); }
                    directionLast = tryDirection;
                    blockLast = blocksForward.Pop();
                }
                blocksBackwardList.Add(blocksForward.Pop());
            }
            else
            {
                // Without jump points every block is popped, giving the full path from start
                // through end.
                while (blocksForward.Count != 0)
                {
                    blocksBackwardList.Add(blocksForward.Pop());
                }
            }
            return blocksBackwardList;
        }
    }
}
