using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
    //*************************************************************************************************
    [GuidAttribute("7735A465-6D1D-4790-8766-F3B712A4F129"), ClassInterface(ClassInterfaceType.AutoDual)]
	public class  UsingStatement
	{
	    private string _text;
	    public string Text 
	    { 
	        get { return _text; } 
	        set { _text = value; }
	    }

		public UsingStatement() 
		{
	        _text = String.Empty;
		}

		public UsingStatement(string text) 
		{
		    _text = text;
		}

		public UsingStatement(UsingStatement usingStatement) 
		{
		    _text = usingStatement.Text;
		}

		public override bool Equals(object obj)
		{
		    // Null or an object of another type reaches the == operator as null and compares
		    // unequal.
		    return this == obj as UsingStatement;
		}


	    /// <summary>
	    /// Two statements are equal when their Text strings match ordinally. A null operand equals
	    /// only null.
	    /// </summary>
	    public static bool operator ==(UsingStatement usingStatement1, UsingStatement usingStatement2) 
	    {
            if (ReferenceEquals(usingStatement1, usingStatement2))
                return true;
            if (ReferenceEquals(usingStatement1, null) || ReferenceEquals(usingStatement2, null))
                return false;
            if (usingStatement1.Text != usingStatement2.Text) 
            {
	            return false;
	        }
	        return true;
	    }
	
	    
		public static bool operator !=(UsingStatement usingStatement1, UsingStatement usingStatement2) 
		{
		    return !(usingStatement1 == usingStatement2);
		}

		
		public override int GetHashCode()
		{
		    // Hashes the same Text that equality compares, so equal statements always share a hash
		    // code.
		    return _text == null ? 0 : _text.GetHashCode();
		}
	}
}
