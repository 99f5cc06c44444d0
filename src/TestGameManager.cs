/*
 * Round-trip test for GameManager's preference helpers, run only in debug builds. It writes a
 * string, a float, a long, an int list, a wrapped list, an instance of a small class and a list of
 * those instances under the single key "test". It reads each value back with the matching type and
 * asserts that it is equal. It also checks PrefsHasKey before and after PrefsDeleteKey. Any
 * exception is caught and only its message is logged.
 */
using System.Collections.Generic;
using UnityEngine;
using SharpUnit;

public class TestGameManager : TestCase
{
  public TestGameManager () { }

  public override void SetUp()
  {
  }

  public override void TearDown()
  {
  }

  [UnitTest]
  public void TestPrefs()
  {
    if (!Debug.isDebugBuild)
      return;

    try {
      
      GameManager.PrefsSet("test", "abc");
      string s = GameManager.PrefsGet<string>("test");
      Assert.Equal("abc", s);
      Assert.True(GameManager.PrefsHasKey("test"));

      // Every write reuses the key "test" and overwrites the previous value, so each read has to
      // follow its own write.
      GameManager.PrefsSet("test", 1f);
      float f = GameManager.PrefsGet<float>("test");
      Assert.Equal(1f, f);

      // 123456789012345 cannot be held exactly in an int or a float, so only a correct long round
      // trip passes.
      GameManager.PrefsSet("test", 123456789012345L);
      long l = GameManager.PrefsGet<long>("test");
      Assert.Equal(123456789012345L, l);
      
      List<int> list = new List<int>();
      list.Add(1);
      list.Add(2);
      list.Add(3);
      GameManager.PrefsSet("test", list);
      List<int> newList = GameManager.PrefsGet<List<int>>("test");
      Assert.Equal(1, newList[0]);
      Assert.Equal(2, newList[1]);
      Assert.Equal(3, newList[2]);

      List<int> list2 = new List<int>();
      list2.Add(1);
      list2.Add(2);
      list2.Add(3);
      // Holds the same values as the bare list above, but stored as the obj field of a
      // JsonWrapper.
      GameManager.PrefsSet("test", new JsonWrapper<List<int>>(list2));
      JsonWrapper<List<int>> newList2 = GameManager.PrefsGet<JsonWrapper<List<int>>>("test");
      Assert.Equal(1, newList2.obj[0]);
      Assert.Equal(2, newList2.obj[1]);
      Assert.Equal(3, newList2.obj[2]);

      CTestGameManager c = new CTestGameManager();
      c.a = 10;
      c.b = "xyz";
      GameManager.PrefsSet("test", c);
      CTestGameManager c2 = GameManager.PrefsGet<CTestGameManager>("test");
      Assert.Equal(10, c2.a);
      Assert.Equal("xyz", c2.b);
      // Deleting the key here lets the next assertion confirm that PrefsHasKey reports it gone.
      GameManager.PrefsDeleteKey("test");
      Assert.False(GameManager.PrefsHasKey("test"));

      CTestGameManager c3 = new CTestGameManager();
      c3.a = 10;
      c3.b = "xyz";
      List<CTestGameManager> list3 = new List<CTestGameManager>();
      list3.Add(c3);
      GameManager.PrefsSet("test", list3);
      List<CTestGameManager> list4 = GameManager.PrefsGet<List<CTestGameManager>>("test");
      Assert.Equal(10, list4[0].a);
      Assert.Equal("xyz", list4[0].b);
      // Leaves no "test" key behind once the test ends.
      GameManager.PrefsDeleteKey("test");


    } catch (System.Exception e) {
      Debug.Log(e.Message);
    }
  }

  public class CTestGameManager
  {
    public int a;
    public string b;
  }

  class JsonWrapper<T>
  {
    public T obj;
    public JsonWrapper(T o)
    {
      obj = o;
    }
    public JsonWrapper()
    {
    }
  }
}
