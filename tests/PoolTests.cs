using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The pool's statics are single-threaded, as in the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.torvinex.utils.Tests
{
    /// <summary>
    /// A script on a prefab that counts the engine's and the pool's messages.
    /// </summary>
    public class Poolable : MonoBehaviour, IPoolableGameObject
    {
        public int Awakes { get; private set; }
        public int Starts { get; private set; }
        public int PoolAwakes { get; private set; }
        public int PoolSleeps { get; private set; }

        private void Awake()
        {
            Awakes++;
        }

        private void Start()
        {
            Starts++;
        }

        public void OnPoolAwake()
        {
            PoolAwakes++;
        }

        public void OnPoolSleep()
        {
            PoolSleeps++;
        }
    }

    public class PoolTests
    {
        /// <summary>
        /// The components are sin 45° and cos 45°, a quarter turn about Y; squared it gives (0, 1,
        /// 0, 0), the half turn checked below.
        /// </summary>
        private static readonly Quaternion QuarterTurnY = new Quaternion(0, 0.7071068f, 0, 0.7071068f);

        /// <summary>
        /// xUnit builds a new PoolTests for each test, so every test starts with its own Level,
        /// pool and Crate, and no pool state carries over between tests.
        /// </summary>
        private readonly GameObject level = new GameObject("Level");
        private readonly GameObjectPool pool;
        private readonly GameObject prefab = new GameObject("Crate");

        public PoolTests()
        {
            // The pool goes under Level so the LateUpdate broadcast in Frame reaches it and
            // everything parked below it.
            var poolObject = new GameObject("Pool");
            poolObject.transform.SetParent(level.transform);
            pool = poolObject.AddComponent<GameObjectPool>();
        }

        private PooledGameObject Get()
        {
            return pool.TryGet(prefab, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// This looks the PrefabPool up on each read instead of keeping it, so the counts asserted
        /// are always the ones for Crate.
        /// </summary>
        private PrefabPool Pool
        {
            get { return pool.GetOrCreatePool(prefab); }
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Four decimals, since the quaternion math in float leaves small errors, such as
            // 0.7071068 squared not being exactly 0.5.
            Assert.Equal(expected.x, actual.x, 4);
            Assert.Equal(expected.y, actual.y, 4);
            Assert.Equal(expected.z, actual.z, 4);
        }

        /// <summary>
        /// Gives the prefab a child holding a ParticleSystem.
        /// </summary>
        private void AddParticleSystem()
        {
            var child = new GameObject("Sparks");
            // Called before the first Get, so every clone copies the Sparks child along with its
            // ParticleSystem.
            child.transform.SetParent(prefab.transform);
            child.AddComponent<ParticleSystem>();
        }

        /// <summary>
        /// Plays one frame, as the engine does.
        /// </summary>
        private void Frame()
        {
            level.transform.BroadcastMessage("LateUpdate", SendMessageOptions.DontRequireReceiver);
        }

        private GameObject Holder(Vector3 position, Quaternion rotation)
        {
            // The holder is parented first and posed after; Level sits at the origin with no
            // rotation, so its world and local poses match.
            var holder = new GameObject("Holder");
            holder.transform.SetParent(level.transform);
            holder.transform.position = position;
            holder.transform.rotation = rotation;
            return holder;
        }

        [Fact]
        public void PrePool_MakesInactiveInstancesInTheSleptContainer()
        {
            var parked = new List<PooledGameObject>();
            pool.InstanceSlept.AddListener(parked.Add);

            pool.PrePool(prefab, 3);
            // A null prefab adds nothing: the counts below stay at one pool and three sleepers.
            pool.PrePool(null, 3);

            Assert.Equal(3, parked.Count);
            Assert.All(parked, i => Assert.Same(pool.SleptContainer, i.transform.parent));
            Assert.All(parked, i => Assert.False(i.gameObject.activeSelf));
            Assert.Equal(3, Pool.AsleepCount);
            Assert.Single(pool.PrefabPools);
            // The name comes from Instantiate's "(Clone)" suffix, and CreatedCount staying at 3
            // shows this Get reused a sleeper.
            var instance = Get();
            Assert.Equal("Crate(Clone)", instance.name);
            Assert.Equal(3, Pool.CreatedCount);
        }

        [Fact]
        public void PrePool_WithMaxCount_TopsUpToCount()
        {
            pool.PrePool(prefab, 4);
            // With 4 already made, asking for 10 makes 6 more; asking for 5 afterwards makes none,
            // since 10 already covers it.
            pool.PrePool(prefab, 10, 20);
            Assert.Equal(10, Pool.CreatedCount);

            pool.PrePool(prefab, 5, 20);
            Assert.Equal(10, Pool.CreatedCount);
        }

        [Fact]
        public void PrePool_WithAnotherPrefab_Throws()
        {
            var other = new GameObject("Barrel");
            // Pool is Crate's PrefabPool, so handing it Barrel must fail.
            var ex = Assert.Throws<Exception>(() => Pool.PrePool(other, 1));
            Assert.StartsWith("Instance ids do not match", ex.Message);
        }

        [Fact]
        public void TryGet_GivesAnActiveInstanceAtThePoseAsked_AndReusesIt()
        {
            var first = pool.TryGet(prefab, new Vector3(1, 2, 3), QuarterTurnY);
            Assert.True(first.gameObject.activeInHierarchy);
            Assert.True(first.Alive);
            // Given a world pose only, the instance is placed under the pool's own transform.
            Assert.Same(pool.transform, first.transform.parent);
            AssertNear(new Vector3(1, 2, 3), first.transform.position);
            var uid = first.Uid;
            first.Release();

            var holder = Holder(new Vector3(4, 0, 0), QuarterTurnY);
            var again = pool.TryGet(prefab, holder.transform);
            Assert.Same(first, again);
            Assert.True(again.gameObject.activeInHierarchy);
            Assert.Same(holder.transform, again.transform.parent);
            AssertNear(new Vector3(4, 0, 0), again.transform.position);
            Assert.Equal(QuarterTurnY.y, again.transform.rotation.y, 4);
            // The reused object is the same one, but it gets a new Uid, and no second instance is
            // created.
            Assert.NotEqual(uid, again.Uid);
            Assert.Equal(1, Pool.CreatedCount);

            Assert.Null(pool.TryGet(null, Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void TryGet_TurnsALocalPoseToWorldUnderARotatedParent()
        {
            var holder = Holder(new Vector3(5, 0, 0), QuarterTurnY);

            // Read in the holder's frame, (0, 0, 2) turned a quarter about Y becomes (2, 0, 0);
            // added to (5, 0, 0) that gives (7, 0, 0). The two quarter turns together make a half
            // turn.
            var got = pool.TryGet(prefab, holder.transform, new Vector3(0, 0, 2), QuarterTurnY, true, true);

            AssertNear(new Vector3(7, 0, 0), got.transform.position);
            Assert.Equal(1f, Math.Abs(got.transform.rotation.y), 4); // half a turn about Y
        }

        [Fact]
        public void TryGet_ReusesTheInstanceAsleepLongest()
        {
            var a = Get();
            var b = Get();
            b.Release();
            a.Release();

            // b was released first, so it is handed out before a.
            Assert.Same(b, Get());
            Assert.Same(a, Get());
        }

        [Fact]
        public void TryGet_PastTheCreateLimit_GivesNull_UntilAnInstanceIsDestroyed()
        {
            pool.DefaultMaxCreateSize = 1;
            var a = Get();
            Assert.Null(Get());

            UnityEngine.Object.Destroy(a.gameObject);

            Assert.Equal(0, Pool.CreatedCount);
            Assert.NotNull(Get());
        }

        [Fact]
        public void TryGet_KeepsAPooledGameObjectThePrefabCarries()
        {
            prefab.AddComponent<PooledGameObject>();
            var list = new List<PooledGameObject>();

            // The prefab already carries a PooledGameObject, so the clone must end up with exactly
            // one.
            Get().GetComponents(list);

            Assert.Single(list);
        }

        [Fact]
        public void Release_ParksTheInstance_ThreeWays_AndIgnoresASecondRelease()
        {
            prefab.AddComponent<Poolable>();
            var a = Get();
            var b = Get();
            var c = Get();

            // The three routes are by the instance, by its GameObject and by any component on it.
            // The second Release of a must not make a fourth sleeper.
            a.Release();
            GameObjectPool.Release(b.gameObject);
            GameObjectPool.Release(c.GetComponent<Poolable>());
            a.Release();

            Assert.Equal(3, Pool.AsleepCount);
            foreach (var instance in new[] { a, b, c })
            {
                Assert.False(instance.Alive);
                Assert.False(instance.gameObject.activeSelf);
                Assert.Same(pool.SleptContainer, instance.transform.parent);
            }
        }

        [Fact]
        public void Release_IntoAFullPool_DestroysTheInstance()
        {
            pool.DefaultMaxPoolSize = 1;
            var a = Get();
            var b = Get();

            a.Release();
            b.Release();

            // With room for only one sleeper, b is destroyed. A destroyed object compares equal to
            // null, and it no longer counts as created.
            Assert.True(b == null);
            Assert.Equal(1, Pool.AsleepCount);
            Assert.Equal(1, Pool.CreatedCount);
        }

        [Fact]
        public void Release_OfAnObjectNoPoolMade_WarnsWithItsPath_AndDestroysIt()
        {
            var stray = new GameObject("Stray");
            stray.transform.SetParent(level.transform);
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                GameObjectPool.Release(stray);
            }
            finally
            {
                Console.SetError(stderr);
            }

            // The path comes from the object's place under Level.
            Assert.Equal("[Pool] Tried to release GameObject not in pool: Level/Stray", log.ToString().Trim());
            Assert.True(stray == null);
        }

        [Fact]
        public void PoolingSettings_OverrideTheDefaults_AndSimulateAwakeStart()
        {
            prefab.AddComponent<Poolable>();
            var settings = prefab.AddComponent<PoolingSettings>();
            settings.MaxCreateSize = 2;
            settings.MaxPoolSize = 1;
            settings.SimulateAwakeStart = true;
            // The prefab's limit of 2 wins over the pool default of 10, and its MaxPoolSize of 1
            // destroys b on release.
            pool.DefaultMaxCreateSize = 10;

            var a = Get();
            var b = Get();
            Assert.Null(Get());
            Assert.True(a.GetComponent<PoolingSettings>() == null);
            Assert.Equal(1, a.GetComponent<Poolable>().Awakes);

            a.Release();
            b.Release();
            Assert.True(b == null);

            Get();
            Assert.Equal(2, a.GetComponent<Poolable>().Awakes);
            Assert.Equal(1, a.GetComponent<Poolable>().Starts);
        }

        [Fact]
        public void PoolCallbacks_ReachThePoolableComponents()
        {
            prefab.AddComponent<Poolable>();

            var poolable = Get().GetComponent<Poolable>();
            // OnPoolAwake runs on every Get, the first one included. Awake still runs only once
            // without SimulateAwakeStart.
            Assert.Equal(1, poolable.PoolAwakes);
            GameObjectPool.Release(poolable);
            Assert.Equal(1, poolable.PoolSleeps);
            Get();
            Assert.Equal(2, poolable.PoolAwakes);
            Assert.Equal(1, poolable.Awakes);
        }

        [Fact]
        public void PoolEvents_AreHeardWithTheInstance()
        {
            var heard = new List<string>();
            pool.InstanceCreated.AddListener(i => heard.Add("created " + i.GetInstanceID()));
            pool.InstanceReused.AddListener(i => heard.Add("reused " + i.GetInstanceID()));
            pool.InstanceSlept.AddListener(i => heard.Add("slept " + i.GetInstanceID()));

            var a = Get();
            a.Release();
            Assert.Same(a, Get());

            var id = a.GetInstanceID();
            // All three events carry the same instance, in the order created, slept, reused.
            Assert.Equal(new[] { "created " + id, "slept " + id, "reused " + id }, heard);
        }

        [Fact]
        public void DestroyedInstance_AsleepIsSkippedAtReuse()
        {
            var a = Get();
            var b = Get();
            a.Release();
            b.Release();

            // a has been asleep longest, yet after it is destroyed it is skipped, so b comes back
            // without a new instance being made.
            UnityEngine.Object.Destroy(a.gameObject);

            Assert.Same(b, Get());
            Assert.Equal(1, Pool.CreatedCount);
        }

        [Fact]
        public void DestroyedPool_ThrowsOnTryGetAndPrePool_AndReleaseDestroys()
        {
            var a = pool.TryGet(prefab, Holder(Vector3.zero, Quaternion.identity).transform);

            // Only the pool component is destroyed. From then on TryGet and PrePool throw, and
            // Release destroys the instance instead of parking it.
            UnityEngine.Object.Destroy(pool);

            Assert.Equal("Game Object Pool already destroyed", Assert.Throws<Exception>(() => Get()).Message);
            Assert.Equal("Game Object Pool already destroyed",
                Assert.Throws<Exception>(() => pool.PrePool(prefab, 1)).Message);
            a.Release();
            Assert.True(a == null);
        }

        [Fact]
        public void PooledParticle_PlaysOnEachUse_AndReleasesItselfOnceStopped()
        {
            AddParticleSystem();
            var effect = pool.TryGetParticle(prefab, new Vector3(1, 0, 0), Quaternion.identity);
            var system = effect.GetComponentsInChildren<ParticleSystem>()[0];
            var pooled = effect.GetComponent<PooledGameObject>();
            Assert.True(system.isPlaying);

            Frame();
            Assert.True(pooled.Alive);

            effect.Stop();
            // Stopping the system alone does nothing; the LateUpdate sent after it is what parks
            // the effect.
            Frame();
            Assert.False(pooled.Alive);
            Assert.Equal(1, Pool.AsleepCount);

            // Getting the parked effect back plays its system again.
            Assert.Same(effect, pool.TryGetParticle(prefab));
            Assert.True(system.isPlaying);
        }

        [Fact]
        public void PooledParticle_WithoutAutoRelease_StaysOut()
        {
            AddParticleSystem();
            var effect = pool.TryGetParticle(prefab);
            // With AutoRelease off, a stopped system is left alone and the effect stays out.
            effect.AutoRelease = false;

            effect.GetComponentsInChildren<ParticleSystem>()[0].Stop(false);
            Frame();

            Assert.True(effect.GetComponent<PooledGameObject>().Alive);
        }
    }
}
