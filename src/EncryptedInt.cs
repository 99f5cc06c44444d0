/// <summary>
/// Holds an int only in scrambled form. The setter stores value plus salt XORed with int.MaxValue,
/// which flips every bit but the sign bit, and the getter XORs again and subtracts the salt. For
/// salt 5 and value 10, rValue is 15 ^ int.MaxValue, and reading it gives 15 - 5 = 10. dValue keeps
/// the last plain value set. Every operator builds a new instance with the same salt instead of
/// changing the operand.
/// </summary>
public class EncryptedInt
{
	private readonly int salt;

	private int rValue;

	private int dValue;

	public int value
	{
		get
		{
			return (rValue ^ int.MaxValue) - salt;
		}
		set
		{
			dValue = value;
			rValue = value + salt ^ int.MaxValue;
		}
	}

	public EncryptedInt(int salt, int value = 0)
	{
		this.salt = salt;
		this.value = value;
	}

	public void Clear()
	{
		value = 0;
	}

	public override string ToString()
	{
		return value.ToString();
	}

	public static EncryptedInt operator +(EncryptedInt self, int n)
	{
		return new EncryptedInt(self.salt, self.value + n);
	}

	public static EncryptedInt operator -(EncryptedInt self, int n)
	{
		return new EncryptedInt(self.salt, self.value - n);
	}

	public static EncryptedInt operator -(EncryptedInt self, EncryptedInt other)
	{
		return new EncryptedInt(self.salt, self.value - other.value);
	}

	public static EncryptedInt operator ++(EncryptedInt self)
	{
		EncryptedInt result = new EncryptedInt(self.salt, self.value + 1);
		return result;
	}

	public static EncryptedInt operator --(EncryptedInt self)
	{
		EncryptedInt result = new EncryptedInt(self.salt, self.value - 1);
		return result;
	}

	public static bool operator >=(EncryptedInt self, int n)
	{
		return self.value >= n;
	}

	public static bool operator <=(EncryptedInt self, int n)
	{
		return self.value <= n;
	}

	public static int operator -(int n, EncryptedInt self)
	{
		return n - self.value;
	}

	public static implicit operator int(EncryptedInt self)
	{
		return self.value;
	}
}
