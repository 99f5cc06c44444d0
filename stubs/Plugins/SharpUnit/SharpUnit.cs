// Stand-in for the SharpUnit unit-test library: TestCase base, [UnitTest] methods, Assert, and a
// small runner (TestSuite) that runs each test between SetUp and TearDown and counts failures.
// A failed assertion throws TestException and is also recorded for the running test, so a test
// that catches every exception itself still counts as failed.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SharpUnit
{
	[AttributeUsage(AttributeTargets.Method)]
	public class UnitTest : Attribute { }

	public class TestException : Exception
	{
		public TestException(string message) : base(message) { }
	}

	public abstract class TestCase
	{
		public virtual void SetUp() { }
		public virtual void TearDown() { }
	}

	public static class Assert
	{
		[ThreadStatic] internal static List<string> failures;

		static void Check(bool ok, string message)
		{
			if (ok) { return; }
			if (failures != null) { failures.Add(message); }
			throw new TestException(message);
		}

		public static void True(bool value) { Check(value, "Expected true"); }

		public static void False(bool value) { Check(!value, "Expected false"); }

		public static void Equal<T>(T expected, T actual)
		{
			Check(EqualityComparer<T>.Default.Equals(expected, actual), "Expected <" + expected + "> but was <" + actual + ">");
		}
	}

	public class TestResult
	{
		public int RunCount;
		public int FailCount;
		public readonly List<string> Failures = new List<string>();
	}

	public class TestSuite
	{
		readonly List<KeyValuePair<TestCase, MethodInfo>> tests = new List<KeyValuePair<TestCase, MethodInfo>>();

		public void AddAll(TestCase test)
		{
			foreach (var m in test.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
				if (m.IsDefined(typeof(UnitTest), true) && m.GetParameters().Length == 0) {
					tests.Add(new KeyValuePair<TestCase, MethodInfo>(test, m));
				}
			}
		}

		public TestResult Run()
		{
			var result = new TestResult();
			foreach (var t in tests) {
				string name = t.Key.GetType().Name + "." + t.Value.Name;
				Assert.failures = new List<string>();
				try {
					t.Key.SetUp();
					try {
						t.Value.Invoke(t.Key, null);
					} finally {
						t.Key.TearDown();
					}
				} catch (Exception e) {
					var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					if (!(inner is TestException)) { Assert.failures.Add(inner.GetType().Name + ": " + inner.Message); }
				}
				result.RunCount++;
				if (Assert.failures.Count > 0) {
					result.FailCount++;
					foreach (var f in Assert.failures) { result.Failures.Add(name + ": " + f); }
				}
				Assert.failures = null;
			}
			return result;
		}
	}
}
