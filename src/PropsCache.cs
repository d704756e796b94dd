/*
 * Static indexes of props, keyed by node and by 2D ground coordinates, and of their modules, keyed
 * by concrete runtime type. Prop fills and empties them as props are built, activated, replaced or
 * deactivated. Node and ground queries remove inactive props, and props outside the given graph,
 * from the shared sets themselves. Module queries filter only a temporary copy. The state outlives
 * any one graph until ClearCache.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public static class PropsCache
    {
        private static Dictionary<Node, HashSet<Prop>> _propsPerNode;
        /// <summary>
        /// Nodes whose coordinates convert to the same 2D value share one set here.
        /// </summary>
        private static Dictionary<UnityEngine.Vector2Int, HashSet<Prop>> _propsPerGround;
        private static Dictionary<Type, HashSet<PropModule>> _allModules;
        private static HashSet<Prop> _removePropsCache;

        private static Dictionary<Node, HashSet<Prop>> PropsPerNode => _propsPerNode ??= new Dictionary<Node, HashSet<Prop>>(1000);
        private static Dictionary<UnityEngine.Vector2Int, HashSet<Prop>> PropsPerGround => _propsPerGround ??= new Dictionary<UnityEngine.Vector2Int, HashSet<Prop>>(1000);
        private static Dictionary<Type, HashSet<PropModule>> AllModules => _allModules ??= new Dictionary<Type, HashSet<PropModule>>(50);

        /// <summary>
        /// Scratch set that collects props to remove, so a set is never changed while it is being
        /// enumerated.
        /// </summary>
        private static HashSet<Prop> RemovePropsCache => _removePropsCache ??= new HashSet<Prop>(100);

        /// <summary>
        /// Results are appended to the caller's list, which is not cleared first. A null graph, a
        /// null node or an unindexed node adds nothing.
        /// </summary>
        public static void FillPropsContaining(TacticMapGraph graph, Node node, List<Prop> props)
        {
            if (graph == null)
            {
                return;
            }
            if (node == null)
            {
                return;
            }
            if (!PropsPerNode.TryGetValue(node, out HashSet<Prop> propsPerNode))
            {
                return;
            }
            RemovePropsNotInGraph(graph, propsPerNode);
            props.AddRange(propsPerNode);
        }

        public static void FillPropsContainingGroundCoordinates(TacticMapGraph graph,  UnityEngine.Vector2Int coordinates, List<Prop> props)
        {
            if (graph == null)
            {
                return;
            }
            if (!PropsPerGround.TryGetValue(coordinates, out HashSet<Prop> propsPerNode))
            {
                return;
            }
            RemovePropsNotInGraph(graph, propsPerNode);
            props.AddRange(propsPerNode);
        }

        public static void FillPropModules<T>(TacticMapGraph graph, List<T> modules) where T : PropModule
        {
            if (graph == null)
            {
                return;
            }
            // Collecting into a pooled set first drops duplicates before they reach the list.
            using (PoolableHashSet<T>.Pool(out HashSet<T> temp))
            {
                FillPropModules(graph, temp);
                modules.AddRange(temp);
            }
        }
        
        public static void FillPropModules<T>(TacticMapGraph graph, HashSet<T> modules) where T : PropModule
        {
            if (graph == null)
            {
                return;
            }
            using (PoolableHashSet<T>.Pool(out HashSet<T> temp))
            {
                Type type = typeof(T);
                Dictionary<Type, HashSet<PropModule>> allModules = AllModules;
                foreach (Type moduleType in allModules.Keys)
                {
                    // Any module type assignable to T is included, so asking for a base type also
                    // gathers modules of all its derived types.
                    if (!type.IsAssignableFrom(moduleType))
                    {
                        continue;
                    }
                    if (!allModules.TryGetValue(moduleType, out HashSet<PropModule> propModules))
                    {
                        continue;
                    }
                    foreach (PropModule propModule in propModules)
                    {
                        if (propModule is T typedModule)
                        {
                            temp.Add(typedModule);
                        }
                    }
                }
                RemovePropsNotInGraph(graph, temp);
                modules.AddRangeNotNull(temp);
            }
        }

        /// <summary>
        /// Safe to call again for the same prop, since duplicates are ignored. Modules are bucketed
        /// by runtime type, so each subclass gets its own set.
        /// </summary>
        public static void AddToCache(Prop prop)
        {

            foreach (Node node in prop.Nodes)
            {
                if (!PropsPerNode.TryGetValue(node, out HashSet<Prop> propsPerNode))
                {
                    propsPerNode = new HashSet<Prop>();
                    PropsPerNode[node] = propsPerNode;
                }
                propsPerNode.AddNotNullNoDuplicate(prop);
                
                UnityEngine.Vector2Int coordinates = node.Coordinates.Convert2D();
                if (!PropsPerGround.TryGetValue(coordinates, out HashSet<Prop> propsPerGround))
                {
                    propsPerGround = new HashSet<Prop>();
                    PropsPerGround[coordinates] = propsPerGround;
                }
                propsPerGround.AddNotNullNoDuplicate(prop);
            }
            
            foreach (PropModule module in prop.Modules)
            {
                Type moduleType = module.GetType();
                if (!AllModules.TryGetValue(moduleType, out HashSet<PropModule> propModules))
                {
                    propModules = new HashSet<PropModule>();
                    AllModules[moduleType] = propModules;
                }
                if (!propModules.Contains(module))
                {
                    propModules.Add(module);
                }
            }
        }

        public static void RemoveFromCache(Prop prop)
        {
            // Works only with the nodes and modules the prop had when it was added. Sets that
            // become empty stay in the dictionaries.
            foreach (Node node in prop.Nodes)
            {
                if (PropsPerNode.TryGetValue(node, out HashSet<Prop> propsPerNode))
                {
                    propsPerNode.Remove(prop);
                }
                if (PropsPerGround.TryGetValue(node.Coordinates.Convert2D(), out HashSet<Prop> propsPerGround))
                {
                    propsPerGround.Remove(prop);
                }
            }
            foreach (PropModule module in prop.Modules)
            {
                Type moduleType = module.GetType();
                if (AllModules.TryGetValue(moduleType, out HashSet<PropModule> propModules))
                {
                    propModules.Remove(module);
                }
            }
        }

        public static void ClearCache()
        {
            // The scratch set is not cleared here; it is emptied after every use anyway.
            AllModules.Clear();
            PropsPerNode.Clear();
            PropsPerGround.Clear();
        }
        
        private static void RemovePropsNotInGraph(TacticMapGraph graph, HashSet<Prop> props)
        {
            RemovePropsCache.Clear();
            foreach (Prop prop in props)
            {
                if (!prop.Active || !graph.Props.Contains(prop))
                {
                    RemovePropsCache.Add(prop);
                }
            }
            props.RemoveRange(RemovePropsCache);
            RemovePropsCache.Clear();
        }
        
        /// <summary>
        /// The module version checks the owning prop of each module.
        /// </summary>
        private static void RemovePropsNotInGraph<T>(TacticMapGraph graph, HashSet<T> modules) where T : PropModule
        {
            using (PoolableHashSet<T>.Pool(out HashSet<T> temp))
            {
                foreach (T module in modules)
                {
                    if (!module.Prop.Active || !graph.Props.Contains(module.Prop))
                    {
                        temp.Add(module);
                    }
                }
                modules.RemoveRange(temp);

            }
        }
    }
}
