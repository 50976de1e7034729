/*
 * Tracks which enemies stand on a waypoint and which are on their way to it, caps their combined
 * monster size at 4, and spreads the occupants around the tile centre. SetNext reserves a place
 * for an enemy. Add then moves it from the pending list into the occupied list. Remove clears it
 * from both lists.
 */
using System.Collections.Generic;
using BraraVan.Base.Helpers.Randomness;
using UnityEngine;

namespace BraraVan.Base
{
    public class Waypoint<T> where T : IPosition
    {
        public T pos3;
        public Vector3 worldPos;
        public List<Waypoint<T>> neighbours = new List<Waypoint<T>>();
        public List<Enemy> curEnemies = new List<Enemy>();
        public List<Enemy> nextEnemies = new List<Enemy>();
        /// <summary>
        /// Sum of MonsterSize over curEnemies, kept in step with that list by Add and Remove.
        /// </summary>
        public int curSize = 0;

        public Waypoint(T pos, Vector3 worldPos)
        {
            pos3 = pos;
            this.worldPos = worldPos;
        }

        public int NextAndCurSize()
        {
            var size = curSize;
            for (var i = nextEnemies.Count - 1; i >= 0; --i)
            {
                size += nextEnemies[i].MonsterSize;
            }
            return size;
        }

        public void Remove(Enemy e)
        {
            if (e == null)
                return;
            if (curEnemies.Remove(e))
            {
                curSize -= e.MonsterSize;
            }
            nextEnemies.Remove(e);
        }

        public void Add(Enemy e)
        {
            if (e == null)
                return;
            curEnemies.Add(e);
            curSize += e.MonsterSize;
            nextEnemies.Remove(e);
        }

        public bool SetNext(Enemy e)
        {
            // Occupants and pending enemies count together, so a total of 3 admits a size-1 enemy
            // (4) but rejects a size-2 one (5).
            if (e == null || e.MonsterSize + NextAndCurSize() > 4)
                return false;
            nextEnemies.Add(e);
            return true;
        }

        static Vector3[] addPos = new Vector3[] { new Vector3(-1, 0, -1), new Vector3(1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1) };

        public Vector3 GetWorldPos(Enemy enemy)
        {
            var c = curEnemies.Count;
            if (c == 1)
                return worldPos;
            var idx = curEnemies.IndexOf(enemy);
            if (idx < 0)
                return worldPos;
            if (c == 2)
            {
                var t = worldPos - Main.Inst.Player.transform.position;
                t.y = 0;
                t.Normalize();
                // The two occupants are shifted a quarter tile to either side, perpendicular to
                // the line from the player.
                return worldPos + Base.Helpers.Math.Rotate(t, Vector3.up, idx == 0 ? 90 : -90) * Main.Inst.tileSize * 0.25f;
            }
            var noise = SimplexNoise.NormalizedNoise(worldPos.x * 0.1f, worldPos.y * 0.1f, worldPos.z * 0.1f);
            // The noise fixes a starting corner for each waypoint position, and the index offsets
            // from it, so up to four occupants take different corners.
            var corner = (idx + Mathf.FloorToInt(Mathf.Clamp01(noise) * 4f)) % 4;
            return worldPos + addPos[corner] * Main.Inst.tileSize * 0.25f;
        }
    }
}
