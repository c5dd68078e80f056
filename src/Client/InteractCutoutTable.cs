/*
 * Tracks a set of game objects, each with its cutout mesh, transform and the tiles that cutout
 * touches, in four parallel lists that share one index. Add rejects a game object already present
 * and computes the touched tiles through a pooled list. Remove takes out the same index from every
 * list and hands back the stored tiles. RemoveMismatched drops an entry only when its cutout or
 * transform differs from the given ones, which leaves the object free to be added again with new
 * values.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Collections.Generic;
using UnityEngine;
namespace Seltalia.Client
{
    class InteractCutoutTable
    {
        /// <summary>
        /// Invariant: all four lists have the same length, and index i in each one belongs to the
        /// same game object. Count reads allCutouts for this reason.
        /// </summary>
        List<GameObject> allGameObjects = new List<GameObject>();
        List<CutoutMesh> allCutouts = new List<CutoutMesh>();
        List<Matrix4x4> allTransforms = new List<Matrix4x4>();
        List<Tile[]> allTouchedTiles = new List<Tile[]>();
        public int Count
        {
            get
            {
                return allCutouts.Count;
            }
        }
        /// <summary>
        /// Each access builds a new ROList from the backing list.
        /// </summary>
        public ROList<GameObject> GameObjects
        {
            get
            {
                return new ROList<GameObject>(allGameObjects);
            }
        }
        public ROList<CutoutMesh> Cutouts
        {
            get
            {
                return new ROList<CutoutMesh>(allCutouts);
            }
        }
        public ROList<Matrix4x4> Transforms
        {
            get
            {
                return new ROList<Matrix4x4>(allTransforms);
            }
        }
        public ROList<Tile[]> TouchedTiles
        {
            get
            {
                return new ROList<Tile[]>(allTouchedTiles);
            }
        }
        /// <summary>
        /// For callers that don't need the touched tiles.
        /// </summary>
        public bool Add(GameObject go, CutoutMesh cutout, Matrix4x4 transform)
        {
            Tile[] dummy;
            return Add(go, cutout, transform, out dummy);
        }
        public bool Add(GameObject go, CutoutMesh cutout, Matrix4x4 transform, out Tile[] touchedTiles)
        {
            touchedTiles = null;
            // A game object that is already present makes Add return false, leaving touchedTiles
            // null and the lists unchanged.
            int index = allGameObjects.WorkingLastIndexOf(go);
            if (index >= 0)
            {
                return false;
            }
            index = Count;
            allGameObjects.Add(go);
            allCutouts.Add(cutout);
            allTransforms.Add(transform);
            // The try/finally returns the pooled list even if GetTouchedTiles throws. ToArray
            // copies first, so the stored array doesn't share storage with the pooled list.
            List<Tile> list = ListPool<Tile>.Get();
            try
            {
                cutout.GetTouchedTiles(transform, list);
                touchedTiles = list.ToArray();
            }
            finally
            {
                ListPool<Tile>.Free(ref list);
            }
            allTouchedTiles.Add(touchedTiles);
            return true;
        }
        /// <summary>
        /// Returns true only when the object was present, differed, and was removed. It returns
        /// false both when the object is absent and when its cutout and transform both match.
        /// </summary>
        public bool RemoveMismatched(GameObject go, CutoutMesh cutout, Matrix4x4 transform)
        {
            int index = allGameObjects.WorkingLastIndexOf(go);
            if (index < 0)
            {
                return false;
            }
            if (allCutouts[index] == cutout && allTransforms[index] == transform)
            {
                return false;
            }
            return Remove(go);
        }
        public bool Remove(GameObject go)
        {
            Tile[] dummy;
            return Remove(go, out dummy);
        }
        public bool Remove(GameObject go, out Tile[] touchedTiles)
        {
            int index = allGameObjects.WorkingLastIndexOf(go);
            if (index < 0)
            {
                touchedTiles = null;
                return false;
            }
            else
            {
                // The tiles are read before the removal, because the index no longer refers to
                // this entry afterwards.
                touchedTiles = allTouchedTiles[index];
                // The same index is removed from all four lists so the entries stay aligned.
                allGameObjects.RemoveAtUnsorted(index);
                allCutouts.RemoveAtUnsorted(index);
                allTransforms.RemoveAtUnsorted(index);
                allTouchedTiles.RemoveAtUnsorted(index);
                return true;
            }
        }
        public void Clear()
        {
            allGameObjects.Clear();
            allCutouts.Clear();
            allTransforms.Clear();
            allTouchedTiles.Clear();
        }
    }
}
