// The host's part, on the engine stand-in in stubs/UnityEngine: a small scene, the pool set going
// through its public calls as a game's scripts make them, one frame played, and what came back.
using System;
using com.torvinex.utils;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var level = new GameObject("Level");
            var pool = new GameObject("Pool");
            pool.transform.SetParent(level.transform);
            var objectPool = pool.AddComponent<GameObjectPool>();
            var player = new GameObject("Player");
            // Player sits under Level as well, so the LateUpdate broadcast from Level below also
            // reaches instances placed under it.
            player.transform.SetParent(level.transform);
            player.transform.position = new Vector3(5, 0, 0);
            player.transform.rotation = new Quaternion(0, 0.7071068f, 0, 0.7071068f); // 90 degrees about Y

            // The prefab: "Spark" with a child holding a ParticleSystem.
            var spark = new GameObject("Spark");
            var sparks = new GameObject("Sparks");
            sparks.transform.SetParent(spark.transform);
            sparks.AddComponent<ParticleSystem>();

            // Listeners go in before PrePool, since PrePool already dispatches InstanceSlept for
            // each instance it parks.
            objectPool.InstanceCreated.AddListener(i => Console.WriteLine("  heard InstanceCreated: " + i.gameObject.GetHierarchicalPath()));
            objectPool.InstanceReused.AddListener(i => Console.WriteLine("  heard InstanceReused: " + i.gameObject.GetHierarchicalPath()));
            objectPool.InstanceSlept.AddListener(i => Console.WriteLine("  heard InstanceSlept: " + i.gameObject.GetHierarchicalPath()));
            var sparkPool = objectPool.GetOrCreatePool(spark);

            Console.WriteLine("PrePool(Spark, 3)");
            objectPool.PrePool(spark, 3);
            Counts(sparkPool);

            Console.WriteLine("TryGet(Spark, (1, 2, 3), identity)");
            var atPose = objectPool.TryGet(spark, new Vector3(1, 2, 3), Quaternion.identity);
            Print(atPose, sparkPool);

            Console.WriteLine("TryGet(Spark, Player)");
            // Placed under Player at Player's world pose: position (5, 0, 0), a quarter turn about
            // Y.
            var underPlayer = objectPool.TryGet(spark, player.transform);
            Print(underPlayer, sparkPool);

            Console.WriteLine("TryGetParticle(Spark, Player, local (0, 0, 2), identity, posIsLocal)");
            // The quarter turn takes local (0, 0, 2) to (2, 0, 0), so the effect lands at world
            // (7, 0, 0).
            var effect = objectPool.TryGetParticle(spark, player.transform, new Vector3(0, 0, 2), Quaternion.identity, true);
            Print(effect.GetComponent<PooledGameObject>(), sparkPool);
            Console.WriteLine("  particles playing: " + effect.GetComponentsInChildren<ParticleSystem>()[0].isPlaying);

            Console.WriteLine("Release the first instance");
            // Released, the instance is no longer alive, turns inactive and waits in the pool's
            // slept container.
            atPose.Release();
            Console.WriteLine("  alive: " + atPose.Alive + ", active: " + atPose.gameObject.activeSelf);
            Counts(sparkPool);

            Console.WriteLine("Stop the effect, then play one frame");
            // Without Stop, the frame would leave the effect out, since its particles are still
            // playing.
            effect.Stop();
            level.transform.BroadcastMessage("LateUpdate", SendMessageOptions.DontRequireReceiver);
            Console.WriteLine("  effect alive: " + effect.GetComponent<PooledGameObject>().Alive + ", at " + effect.gameObject.GetHierarchicalPath());
            Counts(sparkPool);
        }

        private static void Print(PooledGameObject instance, PrefabPool sparkPool)
        {
            var t = instance.transform;
            Console.WriteLine("  got " + instance.name + " uid " + instance.Uid + " at " + t.position + " rotation " +
                t.rotation + " under " + t.parent.gameObject.GetHierarchicalPath() + ", active: " +
                instance.gameObject.activeInHierarchy + ", alive: " + instance.Alive);
            Counts(sparkPool);
        }

        private static void Counts(PrefabPool sparkPool)
        {
            Console.WriteLine("  CreatedCount " + sparkPool.CreatedCount + ", AsleepCount " + sparkPool.AsleepCount);
        }
    }
}
