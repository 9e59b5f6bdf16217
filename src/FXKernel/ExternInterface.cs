/*
 * Holds optional callbacks through which kernel code reaches the host form: image output, text
 * output, reading and writing named controls as strings or integers, getting a bitmap, adding menu
 * items, and CPU start and termination notices. Each callback has a public delegate type, a public
 * field and a setter. Most also have a Call method that returns a neutral value when no callback
 * is set, so callers need no null check. Kernel derives from this class, and its Init copies the
 * fields that have been set into each executor's extIF.
 */
using System.Drawing;

namespace FXKernel
{
	/// <summary>
	/// Common interface for extern function call to Main form
	/// </summary>
	public class ExternInterface
	{
		/// <summary>
		/// Sends a bitmap to the host together with a picture name and the name of the target
		/// picture box.
		/// </summary>
		public delegate int ImgOutputFunc(Bitmap bmp, string PictureName, string PictureBoxName);
		public ImgOutputFunc myImgOutputFunc;
		public void SetDelegateImgOutput(ImgOutputFunc showFunc)
		{
			myImgOutputFunc = showFunc;
		}
		public int CallImgOutputFunc(Bitmap bmp, string PictureName, string PictureBoxName)
		{
			// Returns 0 when no image handler has been registered.
			if (myImgOutputFunc == null) return 0;
			return myImgOutputFunc(bmp, PictureName, PictureBoxName);
		}

		public delegate int StdOutFunc(string OutputString);
		public StdOutFunc myStdOutFunc;
		public void SetDelegateStdOut(StdOutFunc outFunc)
		{
			myStdOutFunc = outFunc;
		}
		public int CallStdOutFunc(string OutputString)
		{
			// Returns 0 when no text handler is set, and the output is dropped.
			if (myStdOutFunc == null) return 0;
			return myStdOutFunc(OutputString);
		}

		public delegate int ControlSetStringValueFunc(string controlName, string data);
		public ControlSetStringValueFunc myControlSetStringValueFunc;
		public void SetDelegateControlSetStringValue(ControlSetStringValueFunc SetStringFunc)
		{
			myControlSetStringValueFunc = SetStringFunc;
		}
		public int CallControlSetStringValue(string controlName, string data)
		{
			// Returns 0 when no setter is registered, so the control keeps its value.
			if (myControlSetStringValueFunc == null) return 0;
			return myControlSetStringValueFunc(controlName, data);
		}

		public delegate string ControlGetStringValueFunc(string controlName);
		public ControlGetStringValueFunc myControlGetStringValueFunc;
		public void SetDelegateControlGetStringValue(ControlGetStringValueFunc GetStringFunc)
		{
			myControlGetStringValueFunc = GetStringFunc;
		}
		public string CallControlGetStringValue(string controlName)
		{
			// Returns an empty string, not null, when no getter is registered.
			if (myControlGetStringValueFunc == null) return "";
			return myControlGetStringValueFunc(controlName);
		}

		public delegate int ControlSetIntegerValueFunc(string controlName, int data);
		public ControlSetIntegerValueFunc myControlSetIntegerValueFunc;
		public void SetDelegateControlSetIntegerValue(ControlSetIntegerValueFunc SetIntegerFunc)
		{
			myControlSetIntegerValueFunc = SetIntegerFunc;
		}
		public int CallControlSetIntegerValue(string controlName, int data)
		{
			// A missing handler gives 0, the same value an integer callback may return.
			if (myControlSetIntegerValueFunc == null) return 0;
			return myControlSetIntegerValueFunc(controlName, data);
		}

		public delegate int ControlGetIntegerValueFunc(string controlName);
		public ControlGetIntegerValueFunc myControlGetIntegerValueFunc;
		public void SetDelegateControlGetIntegerValue(ControlGetIntegerValueFunc GetIntegerFunc)
		{
			myControlGetIntegerValueFunc = GetIntegerFunc;
		}
		public int CallControlGetIntegerValue(string controlName)
		{
			// Returns 0 when no handler is set, which cannot be told apart from a control that
			// really holds 0.
			if (myControlGetIntegerValueFunc == null) return 0;
			return myControlGetIntegerValueFunc(controlName);
		}

		/// <summary>
		/// This class defines no Call method for this callback, and Kernel.Init does not copy it
		/// into the executors.
		/// </summary>
		public delegate Bitmap ControlGetBitmapValueFunc(string controlName);
		public ControlGetBitmapValueFunc myControlGetBitmapValueFunc;
		public void SetDelegateControlGetBitmapValue(ControlGetBitmapValueFunc GetBitmapFunc)
		{
			myControlGetBitmapValueFunc = GetBitmapFunc;
		}

		public delegate int MenuItemAddFunc(string ControlName, string MenuName, string FuncName);
		public MenuItemAddFunc myMenuItemAddFunc;
		public void SetDelegateMenuItemAdd(MenuItemAddFunc MenuItemAddFunction)
		{
			myMenuItemAddFunc = MenuItemAddFunction;
		}
		public int CallMenuItemAdd(string ControlName, string MenuName, string FuncName)
		{
			// Returns 0 when no menu handler is set, so no item is added.
			if (myMenuItemAddFunc == null) return 0;
			return myMenuItemAddFunc(ControlName, MenuName, FuncName);
		}

		public delegate int CPUStartEventFunc(int unitNumber);
		public CPUStartEventFunc myCPUStartEventFunc;
		public void SetDelegateCPUStartEvent(CPUStartEventFunc EventFunc)
		{
			myCPUStartEventFunc = EventFunc;
		}
		public int CallCPUStartEventFunc(int unitNumber)
		{
			// The unit number is the executor's index within the kernel.
			if (myCPUStartEventFunc == null) return 0;

			return myCPUStartEventFunc(unitNumber);
		}

		public delegate int CPUTermEventFunc(int unitNumber);
		public CPUTermEventFunc myCPUTermEventFunc;
		public void SetDelegateCPUTermEvent(CPUTermEventFunc EventFunc)
		{
			myCPUTermEventFunc = EventFunc;
		}
		public int CallCPUTermEventFunc(int unitNumber)
		{
			// Returns 0 when no termination handler has been registered.
			if (myCPUTermEventFunc == null) return 0;

			return myCPUTermEventFunc(unitNumber);
		}
	}
}
