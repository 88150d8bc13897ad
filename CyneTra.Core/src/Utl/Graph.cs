/*
 * Stores a directed graph of string node ids and finds routes through it by breadth-first search.
 * AddNode and AddLink fill two shared maps: each node's outgoing neighbours, and a link id for
 * each (from, to) pair. GetPathLinks returns the link ids along a route with the fewest links.
 * FindPathBFS returns the nodes on such a route. Both return an empty list when the end cannot be
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Utl
{
    /// <summary>
    /// Graph Utilities
    /// </summary>
    ///
    public class Graph
    {
        /// <summary>
        /// Neighbour order decides which of several equally short routes the searches return.
        /// </summary>
        private Dictionary<string, List<string>> adjacencyList;
        private Dictionary<(string, string), string> linkIds;

        public Graph()
        {
            adjacencyList = new Dictionary<string, List<string>>();
            linkIds = new Dictionary<(string, string), string>(); 
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the node already exists, so adding one id
        /// twice fails.
        /// </summary>
        public void AddNode(string node)
        {
            adjacencyList.Add(node, new List<string>());
        }

        public void AddLink(string fromNode, string toNode, string linkId)
        {
            if (!adjacencyList.ContainsKey(fromNode))
            {
                AddNode(fromNode);
            }
            if (!adjacencyList.ContainsKey(toNode))
            {
                AddNode(toNode);
            }

            // Linking the same pair twice lists the neighbour twice and keeps only the latest link
            // id.
            adjacencyList[fromNode].Add(toNode);
            linkIds[(fromNode, toNode)] = linkId; // Store the link ID
        }

        /// <summary>
        /// For links A-&gt;B "x" and B-&gt;C "y", a search from A to C records the parents B:A and
        /// C:B. It then walks back from C, inserting "y" and then "x" at the front, which gives
        /// ["x", "y"]. When start equals end, the loop stops at once and the result is empty.
        /// </summary>
        public List<string> GetPathLinks(string startNode, string endNode)
        {
            var parents = new Dictionary<string, string>();
            var queue = new Queue<string>();
            queue.Enqueue(startNode);

            while (queue.Count > 0)
            {
                var currentNode = queue.Dequeue();
                if (currentNode == endNode)
                    break;

                if (!adjacencyList.ContainsKey(currentNode))
                    continue;

                foreach (var neighbor in adjacencyList[currentNode])
                {
                    // Only a node's first discovery is recorded, so each parent lies on a route
                    // with the fewest links.
                    if (!parents.ContainsKey(neighbor))
                    {
                        parents[neighbor] = currentNode;
                        queue.Enqueue(neighbor);
                    }
                }
            }

            // Reconstruct the path
            var path = new List<string>();
            if (!parents.ContainsKey(endNode))
                return path; // No path found

            var step = endNode;
            while (step != startNode)
            {
                if (!parents.TryGetValue(step, out var parentNode))
                    break; // Should not happen if graph is valid

                path.Insert(0, linkIds[(parentNode, step)]); // Insert the link ID instead of the node
                step = parentNode;
            }

            return path;
        }

        public List<string> FindPathBFS(string startNodeId, string endNodeId)
        {
            var queue = new Queue<string>();
            var visited = new List<string>();
            var previous = new Dictionary<string, string>();

            queue.Enqueue(startNodeId);
            visited.Add(startNodeId);
            // The start's null parent is what ends the reconstruction loop below.
            previous[startNodeId] = null;

            while (queue.Count > 0)
            {
                string currentNodeId = queue.Dequeue();
                if (currentNodeId == endNodeId)
                {
                    break; // Found the destination
                }

                if (!adjacencyList.ContainsKey(currentNodeId))
                {
                    continue;
                }

                foreach (var neighbour in adjacencyList[currentNodeId])
                {
                    if (!visited.Contains(neighbour))
                    {
                        visited.Add(neighbour);
                        queue.Enqueue(neighbour);
                        previous[neighbour] = currentNodeId;
                    }
                }
            }

            // Reconstruct the path
            var path = new List<string>();
            // When start equals end, previous holds the start, so the result is [start] rather
            // than empty.
            if (!previous.ContainsKey(endNodeId))
                return path; // No path found

            string step = endNodeId;
            while (step != null)
            {
                path.Add(step);
                step = previous[step];
            }

            // For A->B->C, the walk back adds C, B and A, and reversing gives A, B, C.
            path.Reverse(); // The path will be reversed, so we correct it
            return path;
        }
    }
}
