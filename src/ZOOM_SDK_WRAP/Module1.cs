/*
 * Connects managed wrapper objects to native code through static helpers. It declares native
 * imports for memory, text conversion, streams and C++ exception support. It adds small container
 * and iterator helpers that read and write raw 8-byte slots, and per-interface GCHandle slots that
 * keep managed event sinks reachable from native callers. Every slot follows the same order:
 * CreateRoot fills it with a handle, SetRootTarget and GetRootTarget replace or read the object
 * behind it, and FreeRoot releases it. Each Allocate overload with an element size above one byte
 * rejects counts whose byte size would not fit in 64 bits, then returns null for zero bytes, sends
 * 4096 bytes or more to cwp and smaller sizes to @new. Module start-up and shut-down share the
 * progress fields, the counter clz and a reference-counted lock: InitializeModule counts the
 * domain before calling eky, Cleanup undoes that count if start-up throws, and DomainUnload lets
 * tear-down run only once per domain.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps this static at one address for the life of the app domain, so
	/// native code can hold a pointer to it. The same attribute is on each static field below for
	/// the same reason.
	/// </summary>
	[FixedAddressValueType]
	internal static a.ej moduleAnchor;

	/// <summary>
	/// The first DomainUnload that gets past its Interlocked.Exchange sets this to 1, so later
	/// unload events for the same domain skip tear-down. ResetDomainUninitialized puts it back to
	/// 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainUninitialized;

	/// <summary>
	/// The only writer here is ResetVtablesProgress, which sets it to b.Progress.NotStarted.
	/// nativeProgress, perProcessProgress and perAppDomainProgress below are likewise reset only by
	/// their own Reset method.
	/// </summary>
	[FixedAddressValueType]
	internal static b.Progress vtablesProgress;

	[FixedAddressValueType]
	internal static b.Progress nativeProgress;

	/// <summary>
	/// DomainUnload does nothing while this is 0, so a domain that never finished start-up is not
	/// torn down. ResetDomainInitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainInitialized;

	/// <summary>
	/// ResetDefaultDomainFlag is its only writer here and sets it to false.
	/// </summary>
	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	[FixedAddressValueType]
	internal static b.Progress perProcessProgress;

	[FixedAddressValueType]
	internal static b.Progress perAppDomainProgress;

	/// <summary>
	/// _initatexit_app_domain sets this equal to __onexitbegin_app_domain, so the exit list starts
	/// empty with begin and end at the same encoded address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Holds the raw value of a GCHandle, which GetLockHandle turns back into a boxed GCHandle.
	/// Null means no handle. SetLockObject clears it before handing the new lock object to eln.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Counts InitializeLock calls not yet matched by ReleaseLock. AddLockReference restarts it at
	/// 0 when it has to create a lock object, and ReleaseLockReference calls elp when it falls to
	/// 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the app-domain exit list, counted in entries. The value 32 is the 256-byte block
	/// from _initatexit_app_domain divided by 8 bytes per function pointer.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list. It is stored after EncodePointer, so any reader must pass
	/// it through DecodePointer before dereferencing it.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer. The list addresses stored by _initatexit_m and
	/// _initatexit_app_domain are encoded, so they are only usable after a round trip through this
	/// call.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// The encoded value is not a usable address by itself. Only DecodePointer in the same process
	/// turns it back into the original pointer.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* p0, ulong p1);

	/// <summary>
	/// This sized delete takes the block's byte count. FreeNode passes 88, the node size that
	/// Allocate(std.kf*) multiplies by, and DestroyAndDelete passes 16 for the object it frees.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

	/// <summary>
	/// Both CopyChars overloads use this. Unlike a plain copy, memmove gives the right result when
	/// the source and destination ranges overlap.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	/// <summary>
	/// Backs every allocation under 4096 bytes in the Allocate helpers and AllocateBytes, and all
	/// of NewBytes. Blocks of 4096 bytes or more go to cwp instead.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(ulong p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	/// <summary>
	/// HeapAlloc and HeapFree take the heap handle as their first argument, for example the one
	/// GetProcessHeap returns. A block must be freed on the same heap it was allocated from.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* HeapAlloc(void* p0, uint p1, ulong p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* GetProcessHeap();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int HeapFree(void* p0, uint p1, void* p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowLengthError(sbyte* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int _purecall();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IsWindow(HWND__* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern _Cvtvec* GetConversionInfo(std._Locinfo* p0, _Cvtvec* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ushort* GetDayNames(std._Locinfo* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ushort* GetMonthNames(std._Locinfo* p0);

	/// <summary>
	/// The return is marshalled as a single byte so that it lines up with a one-byte native bool.
	/// Every bool parameter and return marked U1 in this class follows the same rule.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsStreamGood(std.ios_base* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetStreamFlags(std.ios_base* p0);

	/// <summary>
	/// Two overloads exist. ApplyHex uses the three-argument form with a value and a mask, and
	/// ApplyUppercase uses the two-argument form.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetStreamFlags(std.ios_base* p0, int p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetStreamFlags(std.ios_base* p0, int p1, int p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long StreamPrecision(std.ios_base* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long StreamPrecision(std.ios_base* p0, long p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.hy* WriteNumber(std.hy* p0, int p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.hy* WriteNumber(std.hy* p0, ushort p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyStream(std.hy* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyStreamBase(std.jf* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyStreamBuffer(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.hy* ConstructStream(std.hy* p0, std.jn* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.jf* ConstructStreamBase(std.jf* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte StreamFill(std.jf* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.jn* StreamBuffer(std.jf* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetStreamState(std.jf* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetBufferBegin(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetBufferArea(std.jn* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetReadPointer(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetPutArea(std.jn* p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BumpPutPointer(std.jn* p0, int p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetReadEnd(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetPutBase(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetPutPointer(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetPutEnd(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.hy* FlushStream(std.hy* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void FinishOutput(std.hy* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.hy* TiedStream(std.jf* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetBufferArea(std.jn* p0, sbyte* p1, sbyte* p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.jn* ConstructStreamBuffer(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetBufferLimit(std.jn* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int PutChar(std.jn* p0, sbyte p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte StreamFill(std.jf* p0, sbyte p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long PutChars(std.jn* p0, sbyte* p1, long p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowInvalidArgument(sbyte* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsUncaughtException();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetCurrentProcessId();

	/// <summary>
	/// Writes the id of the process that owns the window through its second argument. Comparing
	/// that id with GetCurrentProcessId tells whether the window belongs to this process.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetWindowThreadProcessId(HWND__* p0, uint* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HINSTANCE__* GetModuleHandleA(sbyte* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.kw* ConstructLock(std.kw* p0, long p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strpbrk(sbyte* p0, sbyte* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strchr(sbyte* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* NewArray(ulong p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void exit(int p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(ulong p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowBadAlloc();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* calloc(ulong p0, ulong p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	/// <summary>
	/// Returns the fractional part of the double and writes the integer part through the pointer.
	/// For 3.25, it returns 0.25 and stores 3.0.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double modf(double p0, double* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void OutputDebugStringW(char* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcstombs_s(ulong* p0, sbyte* p1, ulong p2, char* p3, ulong p4);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FreeLibrary(HINSTANCE__* p0);

	/// <summary>
	/// SetDllDirectoryW changes the directory that Windows searches when LoadLibraryW gets a name
	/// without a path. A module loaded with LoadLibraryW is released with FreeLibrary.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HINSTANCE__* LoadLibraryW(char* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetDllDirectoryW(char* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ExceptionPtrDestroy(void* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __ExceptionPtrCopy(void* p0, void* p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception_context();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_wait_v2();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_notify();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_unlock();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_lock();

	/// <summary>
	/// Copies nothing and returns self, so assigning one of these objects to another leaves the
	/// target unchanged. The Assign overloads for std.kf, std.bo, std.kp and std.cx behave the same
	/// way.
	/// </summary>
	[SpecialName]
	internal unsafe static std.bk* Assign(std.bk* self, std.bk* other)
	{
		return self;
	}

	internal unsafe static void OnLoginReturnWithReason(ZOOM_SDK_WRAP.AuthServiceEvent* self, ZOOMSDK.LOGINSTATUS ret, ZOOMSDK.IAccountInfo* pAccountInfo, ZOOMSDK.LoginFailReason reason)
	{
	}

	internal unsafe static void OnLoginReturn(ZOOM_SDK_WRAP.AuthServiceEvent* self, ZOOMSDK.LOGINSTATUS ret, ZOOMSDK.IAccountInfo* pAccountInfo)
	{
	}

	internal unsafe static void OnLogout(ZOOM_SDK_WRAP.AuthServiceEvent* self)
	{
	}

	internal unsafe static void OnNotificationServiceStatus(ZOOM_SDK_WRAP.AuthServiceEvent* self, ZOOMSDK.SDKNotificationServiceStatus status)
	{
	}

	internal unsafe static void OnNotificationServiceStatus(ZOOM_SDK_WRAP.AuthServiceEvent* self, ZOOMSDK.SDKNotificationServiceStatus status, ZOOMSDK.SDKNotificationServiceError error)
	{
	}

	/// <summary>
	/// Reads the GCHandle stored in the first 8 bytes of self and casts its target to
	/// IAuthServiceEvent. A null target gives null, and a target of another type throws
	/// InvalidCastException. A zero slot, as FreeRoot leaves it, throws InvalidOperationException
	/// when converted to a GCHandle.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IAuthServiceEvent GetRootTarget(da* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IAuthServiceEvent)gCHandle.Target;
	}

	/// <summary>
	/// Same steps and result as GetRootTarget for this slot. Either method can be used.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IAuthServiceEvent ConvertRootTarget(da* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IAuthServiceEvent)gCHandle.Target;
	}

	/// <summary>
	/// Replaces the object behind the existing handle instead of allocating a new one, so the slot
	/// value stays the same and native code holding it keeps working. CreateRoot must have run
	/// first, or the slot does not hold a valid handle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static da* SetRootTarget(da* self, ZOOM_SDK_WRAP.IAuthServiceEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	/// <summary>
	/// Frees the handle so the target can be collected, then writes 0 to the slot. A second call
	/// converts 0 back into a GCHandle and throws InvalidOperationException, so call it once per
	/// CreateRoot.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(da* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	/// <summary>
	/// GCHandle.Alloc(null) creates a normal handle with no target yet. Its IntPtr is stored as a
	/// 64-bit value in the first 8 bytes of self, which is what the Get, Set and Free methods read
	/// back. Each CreateRoot needs a matching FreeRoot to release the handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static da* CreateRoot(da* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Writes 0 into the first 8 bytes and returns self, so the call can be chained into a
	/// constructor expression.
	/// </summary>
	internal unsafe static ZOOMSDK.tagAuthContext* Initialize(ZOOMSDK.tagAuthContext* self)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// The same handle-slot cycle as the da methods above, here holding an
	/// ICustomizedAnnotationControllerEvent sink. A target of any other type makes this cast throw.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.ICustomizedAnnotationControllerEvent GetRootTarget(df* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.ICustomizedAnnotationControllerEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static df* SetRootTarget(df* self, ZOOM_SDK_WRAP.ICustomizedAnnotationControllerEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(df* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	/// <summary>
	/// Allocates the handle with no target. SetRootTarget must give it a sink before GetRootTarget
	/// returns anything other than null.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static df* CreateRoot(df* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Handle slot for an ICustomizedShareRenderEvent sink. It reads the first 8 bytes of self
	/// exactly as the da version does.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.ICustomizedShareRenderEvent GetRootTarget(di* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.ICustomizedShareRenderEvent)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static di* SetRootTarget(di* self, ZOOM_SDK_WRAP.ICustomizedShareRenderEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	/// <summary>
	/// After this call the slot holds 0. Get or Set before the next CreateRoot would throw
	/// InvalidOperationException.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(di* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static di* CreateRoot(di* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Handle slot for an ICustomizedUIMgrEvent sink, with the same create, set, get and free
	/// order.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.ICustomizedUIMgrEvent GetRootTarget(dm* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.ICustomizedUIMgrEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static dm* SetRootTarget(dm* self, ZOOM_SDK_WRAP.ICustomizedUIMgrEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(dm* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static dm* CreateRoot(dm* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Handle slot for an ICustomizedVideoContainerEvent sink. The slot keeps the sink reachable by
	/// the garbage collector for as long as the handle lives.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.ICustomizedVideoContainerEvent GetRootTarget(dr* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.ICustomizedVideoContainerEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static dr* SetRootTarget(dr* self, ZOOM_SDK_WRAP.ICustomizedVideoContainerEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(dr* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static dr* CreateRoot(dr* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Handle slot for an IMeetingAnnotationSupportEvent sink, read the same way as the other
	/// slots.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingAnnotationSupportEvent GetRootTarget(dw* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingAnnotationSupportEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static dw* SetRootTarget(dw* self, ZOOM_SDK_WRAP.IMeetingAnnotationSupportEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(dw* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static dw* CreateRoot(dw* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnHostRequestStartAudio(ZOOM_SDK_WRAP.AudioControlEvent* self, ZOOMSDK.IRequestStartAudioHandler* handler_)
	{
	}

	internal unsafe static void OnAudioInfo(ZOOM_SDK_WRAP.AudioControlEvent* self, char* audioInfo)
	{
	}

	internal unsafe static void OnAudioEnabledChanged(ZOOM_SDK_WRAP.AudioControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
	}

	/// <summary>
	/// Handle slot for an IMeetingAudioCtrlEvent sink. ConvertRootTarget below returns the same
	/// object.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingAudioCtrlEvent GetRootTarget(eg* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingAudioCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingAudioCtrlEvent ConvertRootTarget(eg* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingAudioCtrlEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static eg* SetRootTarget(eg* self, ZOOM_SDK_WRAP.IMeetingAudioCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(eg* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	/// <summary>
	/// Each call allocates a new handle and overwrites the slot, so calling it twice without
	/// FreeRoot in between loses the first handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static eg* CreateRoot(eg* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// The first 8 bytes of self hold the base address of the element block. Element _Pos sits _Pos
	/// * 8 bytes past it, so _Pos 3 gives base + 24. There is no bounds check.
	/// </summary>
	internal unsafe static void** ElementAt(std.bl* self, ulong _Pos)
	{
		return (void**)((long)(_Pos * 8uL) + *(long*)self);
	}

	/// <summary>
	/// All growth and copying happen in cvb; this only forwards the element pointer.
	/// </summary>
	internal unsafe static void PushBack(std.bl* self, void** _Val)
	{
		cvb(self, _Val);
	}

	internal unsafe static void ReleaseVector(std.bl* self)
	{
		cus(self);
	}

	internal unsafe static void ReleaseVector(std.bm* self)
	{
		cut(self);
	}

	/// <summary>
	/// The Allocate helpers never read through their allocator pointer, so the container's own
	/// address serves as the allocator. Every GetAllocator and GetAllocatorConst overload here uses
	/// the same cast.
	/// </summary>
	internal unsafe static std.bn* GetAllocator(std.bl* self)
	{
		return (std.bn*)self;
	}

	internal unsafe static std.bo* GetAllocator(std.bm* self)
	{
		return (std.bo*)self;
	}

	internal unsafe static std.bn* GetAllocator(std.bq* self)
	{
		return (std.bn*)self;
	}

	internal unsafe static std.bo* GetAllocator(std.br* self)
	{
		return (std.bo*)self;
	}

	internal unsafe static void** Unfancy(void** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void DestroyRange(void** _First, void** _Last, std.bn* _Al)
	{
	}

	internal unsafe static std.bn* Initialize(std.bn* self)
	{
		return self;
	}

	internal unsafe static void** Forward(void** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void** Move(void** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bp* Unfancy(std.bp* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void OrphanRange(std.bl* self, void** first, void** last)
	{
	}

	/// <summary>
	/// ulong.MaxValue / 8 is the largest count of 8-byte elements whose byte size still fits in a
	/// ulong. Allocate(std.bn*) checks against the same bound.
	/// </summary>
	internal unsafe static ulong MaxSize(std.bl* self)
	{
		return ulong.MaxValue / 8;
	}

	internal unsafe static std.bn* GetAllocatorConst(std.bl* self)
	{
		return (std.bn*)self;
	}

	internal unsafe static ulong MaxSize(std.bn* allocator)
	{
		return ulong.MaxValue / 8;
	}

	internal unsafe static std.bn* GetAllocatorConst(std.bq* self)
	{
		return (std.bn*)self;
	}

	/// <summary>
	/// Allocates exactly *_Count elements and leaves *_Count unchanged, so the caller gets no extra
	/// capacity beyond what it asked for.
	/// </summary>
	internal unsafe static void** AllocateAtLeast(std.bn* _Al, ulong* _Count)
	{
		return Allocate(_Al, (ulong)(*(long*)_Count));
	}

	internal unsafe static void** ToAddress(void** _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Copies the 8-byte pointer value from value into _Ptr. A raw copy is all that constructing
	/// such an element takes.
	/// </summary>
	internal unsafe static void ConstructElement(std.bn* allocator, void** _Ptr, void** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal unsafe static void** Dereference(void*** _It)
	{
		return (void**)(*(long*)_It);
	}

	internal unsafe static void ConstructAt(void** _Obj, void** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static void CopyElement(std.bn* allocator, void** _Ptr, void** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal unsafe static void DestroyContainer(std.bv* self)
	{
	}

	internal unsafe static void** Allocate(std.bn* self, ulong _Count)
	{
		if (_Count > ulong.MaxValue / 8)
		{
			cwo();
		}
		ulong num = _Count * 8;
		void* result;
		// A zero count returns null without calling either allocator, so callers must accept a
		// null block for an empty request.
		if (num == 0uL)
		{
			result = null;
		}
		else if (num >= 4096)
		{
			result = cwp(num);
		}
		else
		{
			result = @new(num);
		}
		return (void**)result;
	}

	internal unsafe static void** AddressOf(void** _Val)
	{
		return _Val;
	}

	internal unsafe static void** GetValue(void*** _Val)
	{
		return (void**)(*(long*)_Val);
	}

	/// <summary>
	/// Uses the same overflow guard as Allocate(std.bn*) but only returns the byte count. A count
	/// of 10 gives 80.
	/// </summary>
	internal static ulong PointerArrayBytes(ulong _Count)
	{
		if (_Count > ulong.MaxValue / 8)
		{
			cwo();
		}
		return _Count * 8;
	}

	internal unsafe static void*** AddressOf(void*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* NewBytes(ulong _Bytes)
	{
		return @new(_Bytes);
	}

	internal unsafe static void* AllocateBytes(ulong _Bytes)
	{
		if (_Bytes == 0uL)
		{
			return null;
		}
		if (_Bytes >= 4096)
		{
			return cwp(_Bytes);
		}
		return @new(_Bytes);
	}

	/// <summary>
	/// Placement form that ignores _Size and returns _Where unchanged. The object is built in
	/// memory the caller already owns, and nothing is allocated.
	/// </summary>
	internal unsafe static void* @new(ulong _Size, void* _Where)
	{
		return _Where;
	}

	internal static long MaxDifference()
	{
		return long.MaxValue;
	}

	/// <summary>
	/// Compares the pointed-to values as unsigned numbers and returns one of the two pointers, not
	/// a value. On a tie _Left is returned, because the test is right &gt;= left.
	/// </summary>
	internal unsafe static ulong* Min(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		if ((ulong)(*(long*)_Right) >= (ulong)(*(long*)_Left))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static void AllocateProxy(std._Container_base0* self, std._Fake_allocator* allocator)
	{
	}

	internal unsafe static sbyte* Unfancy(sbyte* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Gets the character pointer through cwy, the same call that GetStringPointer and the Json key
	/// helpers use, so all of them see the same buffer.
	/// </summary>
	internal unsafe static sbyte* GetStringData(std.bp* self)
	{
		return cwy((std.cv*)self);
	}

	internal unsafe static void DestroyBuffer(std.cv._Bxty* self)
	{
	}

	internal unsafe static void DestroyStringValue(std.cv* self)
	{
	}

	internal unsafe static void ConstructPair(std.cw* self)
	{
	}

	internal unsafe static void OrphanAll(std._Container_base0* self)
	{
	}

	internal unsafe static std.cx* GetAllocator(std.cw* self)
	{
		return (std.cx*)self;
	}

	internal unsafe static std.cx* GetAllocator(std.bp* self)
	{
		return (std.cx*)self;
	}

	internal unsafe static void Destroy(sbyte** _Obj)
	{
	}

	internal unsafe static void ConstructBuffer(std.cv._Bxty* self)
	{
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal unsafe static void OnChatStatusChanged(ZOOM_SDK_WRAP.ChatControlEvent* self, ZOOMSDK.tagChatStatus* status_)
	{
	}

	internal unsafe static void OnChatMessageDeleted(ZOOM_SDK_WRAP.ChatControlEvent* self, char* msgID, ZOOMSDK.SDKChatMessageDeleteType deleteBy)
	{
	}

	internal unsafe static void OnChatSessionChanged(ZOOM_SDK_WRAP.ChatControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool isStart)
	{
	}

	internal unsafe static void OnFileSendStart(ZOOM_SDK_WRAP.ChatControlEvent* self, ZOOMSDK.ISDKFileSender* sender)
	{
	}

	internal unsafe static void OnFileReceived(ZOOM_SDK_WRAP.ChatControlEvent* self, ZOOMSDK.ISDKFileReceiver* receiver)
	{
	}

	internal unsafe static void OnFileTransferProgress(ZOOM_SDK_WRAP.ChatControlEvent* self, ZOOMSDK.tagSDKFileTransferInfo* info)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingChatCtrlEvent GetRootTarget(ep* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingChatCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingChatCtrlEvent ConvertRootTarget(ep* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingChatCtrlEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ep* SetRootTarget(ep* self, ZOOM_SDK_WRAP.IMeetingChatCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(ep* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static ep* CreateRoot(ep* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnWebinarNeedRegister(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, ZOOMSDK.IWebinarNeedRegisterHandler* handler_)
	{
	}

	internal unsafe static void OnEndOtherMeetingToJoin(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, ZOOMSDK.IEndOtherMeetingToJoinMeetingHandler* handler_)
	{
	}

	internal unsafe static void OnWebinarInputScreenName(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, ZOOMSDK.IWebinarInputScreenNameHandler* pHandler)
	{
	}

	internal unsafe static void OnInputUserInfo(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, ZOOMSDK.IMeetingInputUserInfoHandler* pHandler)
	{
	}

	internal unsafe static void OnArchiveConfirm(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, ZOOMSDK.IMeetingArchiveConfirmHandler* pHandler)
	{
	}

	internal unsafe static void OnFreeMeetingRemainTime(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, uint leftTime)
	{
	}

	internal unsafe static void OnFreeMeetingCountDownStopped(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self)
	{
	}

	internal unsafe static void OnFreeMeetingNeedUpgrade(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self, ZOOMSDK.IMeetingConfigurationFreeMeetingEvent.FreeMeetingNeedUpgradeType type_, char* gift_url)
	{
	}

	internal unsafe static void OnFreeTrialStarted(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self)
	{
	}

	internal unsafe static void OnFreeTrialStopped(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self)
	{
	}

	internal unsafe static void OnUpgradedToPro(ZOOM_SDK_WRAP.MeetingConfigurationEvent* self)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingConfigurationEvent GetRootTarget(er* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingConfigurationEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingConfigurationEvent ConvertRootTarget(er* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingConfigurationEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static er* SetRootTarget(er* self, ZOOM_SDK_WRAP.IMeetingConfigurationEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(er* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static er* CreateRoot(er* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnUserListChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, ZOOMSDK.ef* lstUserID)
	{
	}

	internal unsafe static void OnCoHostChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, uint userId, [MarshalAs(UnmanagedType.U1)] bool isCoHost)
	{
	}

	internal unsafe static void OnHostKeyInvalid(ZOOM_SDK_WRAP.ParticipantsControlEvent* self)
	{
	}

	internal unsafe static void OnAllHandsLowered(ZOOM_SDK_WRAP.ParticipantsControlEvent* self)
	{
	}

	internal unsafe static void OnLocalRecordingStatusChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, uint user_id, ZOOMSDK.RecordingStatus status)
	{
	}

	internal unsafe static void OnAllowRenameChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bAllow)
	{
	}

	internal unsafe static void OnAllowUnmuteSelfChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bAllow)
	{
	}

	internal unsafe static void OnAllowShareWhiteboardChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bAllow)
	{
	}

	internal unsafe static void OnAllowRequestLocalRecordingChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bAllow)
	{
	}

	internal unsafe static void OnRequestLocalRecordingPrivilegeChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, ZOOMSDK.LocalRecordingRequestPrivilegeStatus status)
	{
	}

	internal unsafe static void OnUserAvatarUpdated(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, uint userID)
	{
	}

	internal unsafe static void OnAllowStartVideoChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bAllow)
	{
	}

	internal unsafe static void OnFocusModeStateChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
	}

	internal unsafe static void OnFocusModeShareTypeChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, ZOOMSDK.FocusModeShareType type)
	{
	}

	internal unsafe static void OnProfilePictureHiddenChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bHidden)
	{
	}

	internal unsafe static void OnAuthorizationChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, uint authorizeUserID)
	{
	}

	internal unsafe static void OnNameTagStatusChanged(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bOn, uint userID)
	{
	}

	internal unsafe static void OnNameTagRosterUpdated(ZOOM_SDK_WRAP.ParticipantsControlEvent* self, uint userID)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingParticipantsCtrlEvent GetRootTarget(ev* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingParticipantsCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingParticipantsCtrlEvent ConvertRootTarget(ev* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingParticipantsCtrlEvent)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ev* SetRootTarget(ev* self, ZOOM_SDK_WRAP.IMeetingParticipantsCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(ev* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static ev* CreateRoot(ev* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnRecordingConverted(ZOOM_SDK_WRAP.RecordingControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bsuccess, int iResult, char* szPath)
	{
	}

	internal unsafe static void OnRecordingConvertProgress(ZOOM_SDK_WRAP.RecordingControlEvent* self, int iPercentage)
	{
	}

	internal unsafe static void OnCloudRecordingStatus(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.RecordingStatus status)
	{
	}

	internal unsafe static void OnLocalRecordingPrivilegeRequestStatus(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.RequestLocalRecordingStatus status)
	{
	}

	internal unsafe static void OnCustomizedLocalRecordingSource(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.ICustomizedLocalRecordingLayoutHelper* layout_helper)
	{
	}

	internal unsafe static void OnLocalRecordingPrivilegeRequested(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.IRequestLocalRecordingPrivilegeHandler* handler)
	{
	}

	internal unsafe static void OnLocalRecordingPrivilegeRequested(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOM_SDK_WRAP.IRequestLocalRecordingPrivilegeHandler* handler)
	{
	}

	internal unsafe static void OnCloudRecordingStorageFull(ZOOM_SDK_WRAP.RecordingControlEvent* self, long gracePeriodDate)
	{
	}

	internal unsafe static void OnRequestEnableAndStartSmartRecording(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.IRequestEnableAndStartSmartRecordingHandler* handler)
	{
	}

	internal unsafe static void OnSmartRecordingEnableAction(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.ISmartRecordingEnableActionHandler* handler)
	{
	}

	internal unsafe static void OnRequestCloudRecordingResponse(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.RequestStartCloudRecordingStatus status)
	{
	}

	internal unsafe static void OnStartCloudRecordingRequested(ZOOM_SDK_WRAP.RecordingControlEvent* self, ZOOMSDK.IRequestStartCloudRecordingHandler* handler)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingRecordingCtrlEvent GetRootTarget(ey* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingRecordingCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingRecordingCtrlEvent ConvertRootTarget(ey* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingRecordingCtrlEvent)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ey* SetRootTarget(ey* self, ZOOM_SDK_WRAP.IMeetingRecordingCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(ey* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static ey* CreateRoot(ey* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnRemoteControlUserChanged(ZOOM_SDK_WRAP.RemoteCtrlEvent* self, uint userId)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingRemoteCtrlEvent GetRootTarget(fc* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingRemoteCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingRemoteCtrlEvent ConvertRootTarget(fc* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingRemoteCtrlEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static fc* SetRootTarget(fc* self, ZOOM_SDK_WRAP.IMeetingRemoteCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(fc* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static fc* CreateRoot(fc* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnShareChanged(ZOOM_SDK_WRAP.SharingControlEvent* self)
	{
	}

	internal unsafe static void OnMultiShareSwitchToSingle(ZOOM_SDK_WRAP.SharingControlEvent* self, ZOOMSDK.IShareSwitchMultiToSingleConfirmHandler* handler_)
	{
	}

	internal unsafe static void OnShareSettingTypeChanged(ZOOM_SDK_WRAP.SharingControlEvent* self, ZOOMSDK.ShareSettingType type)
	{
	}

	internal unsafe static void OnSharedVideoEnded(ZOOM_SDK_WRAP.SharingControlEvent* self)
	{
	}

	internal unsafe static void OnVideoFilePlayError(ZOOM_SDK_WRAP.SharingControlEvent* self, ZOOMSDK.ZoomSDKVideoFileSharePlayError error)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingShareCtrlEvent GetRootTarget(fd* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingShareCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingShareCtrlEvent ConvertRootTarget(fd* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingShareCtrlEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static fd* SetRootTarget(fd* self, ZOOM_SDK_WRAP.IMeetingShareCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(fd* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static fd* CreateRoot(fd* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnStartShareButtonClicked(ZOOM_SDK_WRAP.UiControlEvent* self)
	{
	}

	internal unsafe static void OnEndMeetingButtonClicked(ZOOM_SDK_WRAP.UiControlEvent* self)
	{
	}

	internal unsafe static void OnParticipantListButtonClicked(ZOOM_SDK_WRAP.UiControlEvent* self)
	{
	}

	internal unsafe static void OnAudioButtonClicked(ZOOM_SDK_WRAP.UiControlEvent* self, ZOOMSDK.tagAudioBtnClickedCallbackInfo info)
	{
	}

	internal unsafe static void OnAudioMenuButtonClicked(ZOOM_SDK_WRAP.UiControlEvent* self)
	{
	}

	internal unsafe static void OnBreakoutRoomButtonClicked(ZOOM_SDK_WRAP.UiControlEvent* self)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingUIControllerEvent GetRootTarget(fe* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingUIControllerEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingUIControllerEvent ConvertRootTarget(fe* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingUIControllerEvent)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static fe* SetRootTarget(fe* self, ZOOM_SDK_WRAP.IMeetingUIControllerEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(fe* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static fe* CreateRoot(fe* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static void OnHostRequestStartVideo(ZOOM_SDK_WRAP.VideoControlEvent* self, ZOOMSDK.IRequestStartVideoHandler* handler_)
	{
	}

	internal unsafe static void OnActiveSpeakerVideoUserChanged(ZOOM_SDK_WRAP.VideoControlEvent* self, uint userid)
	{
	}

	internal unsafe static void OnActiveVideoUserChanged(ZOOM_SDK_WRAP.VideoControlEvent* self, uint userid)
	{
	}

	internal unsafe static void OnHostVideoOrderUpdated(ZOOM_SDK_WRAP.VideoControlEvent* self, ZOOMSDK.ef* orderList)
	{
	}

	internal unsafe static void OnLocalVideoOrderUpdated(ZOOM_SDK_WRAP.VideoControlEvent* self, ZOOMSDK.ef* localOrderList)
	{
	}

	internal unsafe static void OnFollowHostVideoOrderChanged(ZOOM_SDK_WRAP.VideoControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool bFollow)
	{
	}

	internal unsafe static void OnUserVideoQualityChanged(ZOOM_SDK_WRAP.VideoControlEvent* self, ZOOMSDK.VideoConnectionQuality quality, uint userid)
	{
	}

	internal unsafe static void OnVideoAlphaModeChanged(ZOOM_SDK_WRAP.VideoControlEvent* self, [MarshalAs(UnmanagedType.U1)] bool isAlphaModeOn)
	{
	}

	internal unsafe static void OnCameraControlRequestReceived(ZOOM_SDK_WRAP.VideoControlEvent* self, uint userId, ZOOMSDK.CameraControlRequestType requestType, ZOOMSDK.ICameraControlRequestHandler* pHandler)
	{
	}

	internal unsafe static void OnCameraControlRequestResult(ZOOM_SDK_WRAP.VideoControlEvent* self, uint userId, ZOOMSDK.CameraControlRequestResult result)
	{
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingVideoCtrlEvent GetRootTarget(fh* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingVideoCtrlEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingVideoCtrlEvent ConvertRootTarget(fh* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingVideoCtrlEvent)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static fh* SetRootTarget(fh* self, ZOOM_SDK_WRAP.IMeetingVideoCtrlEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(fh* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static fh* CreateRoot(fh* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Stores the caller's pointer without copying the text. The C string must stay alive for as
	/// long as this StaticString is used, and GetText and ToCString return that same pointer.
	/// </summary>
	internal unsafe static Json.StaticString* Initialize(Json.StaticString* self, sbyte* czstring)
	{
		*(long*)self = (long)czstring;
		return self;
	}

	internal unsafe static sbyte* GetText(Json.StaticString* self)
	{
		return (sbyte*)(*(long*)self);
	}

	internal unsafe static sbyte* ToCString(Json.StaticString* self)
	{
		return (sbyte*)(*(long*)self);
	}

	/// <summary>
	/// The call passes 2048 as the value and 3584, which is 512 + 1024 + 2048, as the mask. So the
	/// value is one of the three bits the mask covers. The stream pointer is returned so calls can
	/// be chained.
	/// </summary>
	internal unsafe static std.ios_base* ApplyHex(std.ios_base* _Iosbase)
	{
		SetStreamFlags(_Iosbase, 2048, 3584);
		return _Iosbase;
	}

	internal unsafe static std.ios_base* ApplyUppercase(std.ios_base* _Iosbase)
	{
		SetStreamFlags(_Iosbase, 4);
		return _Iosbase;
	}

	/// <summary>
	/// Skips null so callers can pass a pointer that was never set. The memory must come from the C
	/// heap, such as malloc or calloc, because it goes to free.
	/// </summary>
	internal unsafe static void FreeString(sbyte* value)
	{
		if (value != null)
		{
			free(value);
		}
	}

	internal unsafe static std.gi* Initialize(std.gi* self)
	{
		*(long*)self = 0L;
		return self;
	}

	internal unsafe static std.gc* Initialize(std.gc* self)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// The iterator's first 8 bytes point at a node, and the Json.Value starts 48 bytes into it.
	/// Increment and Decrement move that same node pointer through drl and drk.
	/// </summary>
	internal unsafe static Json.Value* Dereference(Json.ValueIteratorBase* self)
	{
		return (Json.Value*)(*(long*)self + 48L);
	}

	internal unsafe static void Increment(Json.ValueIteratorBase* self)
	{
		drl((std.gs*)self);
	}

	internal unsafe static void Decrement(Json.ValueIteratorBase* self)
	{
		drk((std.gs*)self);
	}

	internal unsafe static Json.Value.CommentInfo* Initialize(Json.Value.CommentInfo* self)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// Frees the comment buffer in the first 8 bytes if it is non-zero. Initialize sets that field
	/// to 0, so an object with no comment frees nothing.
	/// </summary>
	internal unsafe static void ReleaseCommentInfo(Json.Value.CommentInfo* self)
	{
		ulong comment = (ulong)(*(long*)self);
		if (comment != 0uL)
		{
			free((void*)comment);
		}
	}

	internal unsafe static sbyte* GetCString(Json.Value.CZString* self)
	{
		return (sbyte*)(*(long*)self);
	}

	/// <summary>
	/// Always tears down the tree. Only when bit 0 of flags is set is the 16-byte object itself
	/// freed as well: flags 1 destroys and frees, while flags 0 or 2 only destroy. Self is returned
	/// in both cases.
	/// </summary>
	internal unsafe static void* DestroyAndDelete(std.ht* self, uint flags)
	{
		DestroyTree((std.ju*)self);
		if ((flags & 1u) != 0)
		{
			delete((void*)self, 16uL);
		}
		return (void*)self;
	}

	internal unsafe static void DestroyMap(std.ht* self)
	{
		DestroyTree((std.ju*)self);
	}

	/// <summary>
	/// Returns -1 when diq(self, other) holds and 1 when diq(other, self) holds. When neither holds
	/// it returns 0, so two values that neither orders first compare as 0.
	/// </summary>
	internal unsafe static int Compare(Json.Value* self, Json.Value* other)
	{
		if (diq(self, other))
		{
			return -1;
		}
		int result;
		if (!diq(other, self))
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Swapping the arguments to diq gives the other orderings. LessOrEqual is not diq(other,
	/// self), GreaterOrEqual is not diq(self, other), and Greater is diq(other, self), so all of
	/// them agree with Compare.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LessOrEqual(Json.Value* self, Json.Value* other)
	{
		return !diq(other, self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GreaterOrEqual(Json.Value* self, Json.Value* other)
	{
		return !diq(self, other);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Greater(Json.Value* self, Json.Value* other)
	{
		return diq(other, self);
	}

	/// <summary>
	/// Negates diu rather than building on diq, so it can disagree with Compare when diu and diq
	/// treat two values differently.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(Json.Value* self, Json.Value* other)
	{
		return !diu(self, other);
	}

	internal unsafe static long AsLargestInt(Json.Value* self)
	{
		return dja(self);
	}

	internal unsafe static ulong AsLargestUInt(Json.Value* self)
	{
		return djb(self);
	}

	/// <summary>
	/// Looks up by C string and passes false as djp's third argument. Only the Json.StaticString
	/// overload passes true, and FindMember calls fkl instead of djp.
	/// </summary>
	internal unsafe static Json.Value* GetMember(Json.Value* self, sbyte* key)
	{
		return djp(self, key, false);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsValidIndex(Json.Value* self, uint index)
	{
		// An index is valid when it is below dji(self). If dji returns 3, indices 0 to 2 pass and
		// 3 fails; if it returns 0, every index fails.
		return index < dji(self);
	}

	/// <summary>
	/// Turns the std.bp key into its character pointer with cwy, then does the same djp lookup as
	/// the C-string overload.
	/// </summary>
	internal unsafe static Json.Value* GetMember(Json.Value* self, std.bp* key)
	{
		sbyte* keyText = cwy((std.cv*)key);
		return djp(self, keyText, false);
	}

	internal unsafe static Json.Value* FindMember(Json.Value* self, std.bp* key)
	{
		sbyte* keyText = cwy((std.cv*)key);
		return fkl(self, keyText);
	}

	/// <summary>
	/// The key text is read straight from the first 8 bytes of the StaticString. This is the one
	/// lookup that passes true to djp.
	/// </summary>
	internal unsafe static Json.Value* GetMember(Json.Value* self, Json.StaticString* key)
	{
		sbyte* czstring = (sbyte*)(*(long*)key);
		return djp(self, czstring, true);
	}

	/// <summary>
	/// True if either dkb or dkc holds. When dkb is already true, dkc is not called.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNumeric(Json.Value* self)
	{
		return dkb(self) || dkc(self);
	}

	internal unsafe static void SetComment(Json.Value* self, std.bp* comment, Json.CommentPlacement placement)
	{
		sbyte* commentText = cwy((std.cv*)comment);
		dkj(self, commentText, placement);
	}

	internal unsafe static void InvalidPath(Json.Path* self, std.bp* path, int location)
	{
	}

	/// <summary>
	/// Adding 255 and truncating to byte is the same as subtracting 1, so exactly the values 1 to
	/// 31 pass. ch 1 gives 0 and ch 31 gives 30, both true. ch 32 gives 31, and ch 0 or any
	/// negative ch gives 159 or more, all false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsControlCharacter(sbyte ch)
	{
		return (byte)(ch + 255) <= 30u;
	}

	internal unsafe static void OnMeetingStatisticsWarning(ZOOM_SDK_WRAP.MeetingServiceEvent* self, ZOOMSDK.StatisticsWarningType type)
	{
	}

	internal unsafe static void OnMeetingParameterNotification(ZOOM_SDK_WRAP.MeetingServiceEvent* self, ZOOMSDK.tagMeetingParameter* meeting_param)
	{
	}

	internal unsafe static void OnSuspendParticipantsActivities(ZOOM_SDK_WRAP.MeetingServiceEvent* self)
	{
	}

	internal unsafe static void OnActiveStateChanged(ZOOM_SDK_WRAP.MeetingServiceEvent* self, [MarshalAs(UnmanagedType.U1)] bool bActive)
	{
	}

	internal unsafe static void OnMeetingTopicChanged(ZOOM_SDK_WRAP.MeetingServiceEvent* self, char* sTopic)
	{
	}

	internal unsafe static void OnMeetingFullToWatchLiveStream(ZOOM_SDK_WRAP.MeetingServiceEvent* self, char* sLiveStreamUrl)
	{
	}

	/// <summary>
	/// Handle slot for an IMeetingServiceEvent sink, following the same create, set, get and free
	/// order as the other slots.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingServiceEvent GetRootTarget(hz* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingServiceEvent)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.IMeetingServiceEvent ConvertRootTarget(hz* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.IMeetingServiceEvent)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static hz* SetRootTarget(hz* self, ZOOM_SDK_WRAP.IMeetingServiceEvent target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(hz* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static hz* CreateRoot(hz* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Iterators of this kind compare only their raw 8-byte position, so two iterators are equal
	/// exactly when they point at the same byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.gr* self, std.gr* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	/// <summary>
	/// Steps one byte, the size of an sbyte element. Advance below moves by any signed number of
	/// bytes instead.
	/// </summary>
	internal unsafe static std.gr* Increment(std.gr* self)
	{
		*(long*)self = *(long*)self + 1L;
		return self;
	}

	internal unsafe static sbyte* Dereference(std.gr* self)
	{
		return (sbyte*)(*(long*)self);
	}

	/// <summary>
	/// Advances 32 bytes, the stride that ElementAt(std.bm*) uses, so each step lands on the next
	/// std.bp element.
	/// </summary>
	internal unsafe static std.ib* Increment(std.ib* self)
	{
		*(long*)self = *(long*)self + 32L;
		return self;
	}

	internal unsafe static std.bp* Dereference(std.ib* self)
	{
		return (std.bp*)(*(long*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.ic* self, std.ic* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.ic* self, std.ic* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.iy* self, std.iy* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	/// <summary>
	/// Steps 40 bytes, the element size that Allocate(std.km*) multiplies by for Json.PathArgument.
	/// </summary>
	internal unsafe static std.iy* Increment(std.iy* self)
	{
		*(long*)self = *(long*)self + 40L;
		return self;
	}

	internal unsafe static Json.PathArgument* Dereference(std.iy* self)
	{
		return (Json.PathArgument*)(*(long*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.hw* self, std.hw* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static Json.PathArgument** Dereference(std.hw* self)
	{
		return (Json.PathArgument**)(*(long*)self);
	}

	/// <summary>
	/// Same addressing as the pointer vector but with a 32-byte stride, so _Pos 2 gives base + 64.
	/// </summary>
	internal unsafe static std.bp* ElementAt(std.bm* self, ulong _Pos)
	{
		return (std.bp*)((long)(_Pos * 32uL) + *(long*)self);
	}

	/// <summary>
	/// Copies the vector's first-element pointer, from its first 8 bytes, into result. Returning
	/// result lets the call be used inside an expression.
	/// </summary>
	internal unsafe static std.ib* Begin(std.bm* self, std.ib* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static void PushBack(std.bm* self, std.bp* _Val)
	{
		dut(self, _Val);
	}

	internal unsafe static void EmplaceBack(std.bm* self, std.bp* _Val)
	{
		duu(self, _Val);
	}

	internal unsafe static std.gi* Decrement(std.gi* self)
	{
		drk((std.gs*)self);
		return self;
	}

	internal unsafe static std.gi* Increment(std.gi* self)
	{
		drl((std.gs*)self);
		return self;
	}

	/// <summary>
	/// The node pointer plus 32 is where the stored std.hu value begins. The std.gc and std.gs
	/// iterators and MemberAccess use the same offset.
	/// </summary>
	internal unsafe static std.hu* Dereference(std.gi* self)
	{
		return (std.hu*)(*(long*)self + 32L);
	}

	internal unsafe static std.hu* MemberAccess(std.gi* self)
	{
		return (std.hu*)(*(long*)self + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.gc* self, std.gc* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.gc* self, std.gc* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static std.gc* Decrement(std.gc* self)
	{
		drk((std.gs*)self);
		return self;
	}

	internal unsafe static std.gc* Increment(std.gc* self)
	{
		drl((std.gs*)self);
		return self;
	}

	internal unsafe static std.hu* Dereference(std.gc* self)
	{
		return (std.hu*)(*(long*)self + 32L);
	}

	internal unsafe static std.gs* Initialize(std.gs* self)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// Stores dvb's result as the iterator's node pointer and returns result.
	/// </summary>
	internal unsafe static std.gi* Find(std.ju* self, std.gi* result, Json.Value.CZString* _Keyval)
	{
		*(long*)result = (long)dvb(self, _Keyval);
		return result;
	}

	internal unsafe static std.gi* Begin(std.ju* self, std.gi* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	/// <summary>
	/// Passes self twice, once as the tree and once as its allocator, since both casts name the
	/// same object.
	/// </summary>
	internal unsafe static void DestroyTree(std.ju* self)
	{
		dvd((std.jy*)self, (std.kf*)self);
	}

	internal unsafe static std.iy* Begin(std.jv* self, std.iy* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static void PushBack(std.jv* self, Json.PathArgument* _Val)
	{
		dvg(self, _Val);
	}

	internal unsafe static void EmplaceBack(std.jv* self, Json.PathArgument* _Val)
	{
		dvh(self, _Val);
	}

	internal unsafe static void ReleaseVector(std.jv* self)
	{
		drs(self);
	}

	internal unsafe static std.hw* Begin(std.hv* self, std.hw* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static void PushBack(std.hv* self, Json.PathArgument** _Val)
	{
		dvl(self, _Val);
	}

	internal unsafe static void ReleaseVector(std.hv* self)
	{
		drt(self);
	}

	internal unsafe static std.jw* Begin(std.bp* self, std.jw* result)
	{
		*(long*)result = (long)fkg((std.cv*)self);
		return result;
	}

	internal unsafe static std.bp* Append(std.bp* self, sbyte _Ch)
	{
		drx(self, _Ch);
		return self;
	}

	/// <summary>
	/// Keeps only the element pointer and ignores _Pvector. The other iterator Initialize overloads
	/// likewise keep just their first pointer argument.
	/// </summary>
	internal unsafe static std.ib* Initialize(std.ib* self, std.bp* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal unsafe static std.gi* Initialize(std.gi* self, std.jx* _Pnode, std.jy* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal unsafe static std.jw* Initialize(std.jw* self, sbyte* _Parg, std._Container_base0* _Pcont)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal unsafe static std.gc* Initialize(std.gc* self, std.jx* _Pnode, std.jy* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal unsafe static std.hu* Forward(std.hu* _Val)
	{
		return _Val;
	}

	internal unsafe static sbyte* Forward(sbyte* _Val)
	{
		return _Val;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.gr* self, std.gr* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	/// <summary>
	/// Moves by _Off bytes, so a negative _Off moves backward. There is no range check against the
	/// string.
	/// </summary>
	internal unsafe static std.gr* Advance(std.gr* self, long _Off)
	{
		*(long*)self += _Off;
		return self;
	}

	internal unsafe static std.gr* Initialize(std.gr* self, sbyte* _Parg, std._Container_base0* _Pstring)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal unsafe static void CompatibleIterator(std.ic* self, std.ic* _Right)
	{
	}

	internal unsafe static std.ic* Increment(std.ic* self)
	{
		*(long*)self = *(long*)self + 32L;
		return self;
	}

	internal unsafe static std.bp* Dereference(std.ic* self)
	{
		return (std.bp*)(*(long*)self);
	}

	internal unsafe static std.ic* Initialize(std.ic* self, std.bp* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.iy* self, std.iy* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static std.iy* Initialize(std.iy* self, Json.PathArgument* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal unsafe static void CompatibleIterator(std.hw* self, std.hw* _Right)
	{
	}

	internal unsafe static std.hw* Initialize(std.hw* self, Json.PathArgument** _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	/// <summary>
	/// ulong.MaxValue / 32 is the largest count of 32-byte elements whose total size fits in a
	/// ulong.
	/// </summary>
	internal unsafe static ulong MaxSize(std.bm* self)
	{
		return ulong.MaxValue / 32;
	}

	internal unsafe static std.gs* Initialize(std.gs* self, std.jx* _Pnode, std.jy* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal unsafe static void OrphanNode(std.jy* self, std.jx* _Ptr)
	{
	}

	internal unsafe static std.jy* GetTreeValue(std.ju* self)
	{
		return (std.jy*)self;
	}

	internal unsafe static std.jy* GetTreeValueConst(std.ju* self)
	{
		return (std.jy*)self;
	}

	internal unsafe static std.kf* GetAllocator(std.ju* self)
	{
		return (std.kf*)self;
	}

	internal unsafe static std.kf* GetAllocatorConst(std.ju* self)
	{
		return (std.kf*)self;
	}

	internal unsafe static std.kf* CopyConstruct(std.kf* self, std.kf* _Al)
	{
		return self;
	}

	internal unsafe static std.cx* CopyConstruct(std.cx* self, std.cx* _Al)
	{
		return self;
	}

	internal static int EndOfFile()
	{
		return -1;
	}

	/// <summary>
	/// Turns the end-of-file value -1 into 0 and passes every other value through. For example, -1
	/// gives 0 and 65 gives 65.
	/// </summary>
	internal static int NotEof(int _Meta)
	{
		int result;
		if (_Meta == -1)
		{
			result = 0;
		}
		else
		{
			result = _Meta;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool Equal(int _Left, int _Right)
	{
		return _Left == _Right;
	}

	/// <summary>
	/// Going through byte puts every character in the range 0 to 255. So sbyte -1 becomes 255 and
	/// can never equal EndOfFile's -1.
	/// </summary>
	internal static int ToInt(sbyte _Ch)
	{
		return (byte)_Ch;
	}

	/// <summary>
	/// Keeps the low 8 bits, so 255 gives -1 and 65 gives 65.
	/// </summary>
	internal static sbyte ToChar(int _Meta)
	{
		return (sbyte)_Meta;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool Equal(sbyte _Left, sbyte _Right)
	{
		return _Left == _Right;
	}

	[SpecialName]
	internal unsafe static std.kf* Assign(std.kf* self, std.kf* other)
	{
		return self;
	}

	internal unsafe static void CompatibleIterator(std.gr* self, std.gr* _Right)
	{
	}

	/// <summary>
	/// Each input bit maps to an output bit: bit 1 clear gives 4, bit 2 clear adds 2, bit 8 adds 8,
	/// and bit 4 adds 16. For example, 1 gives 2, 2 gives 4, 3 gives 0, 9 gives 10 and 4 gives 22.
	/// </summary>
	internal static int TranslateOpenMode(int _Mode)
	{
		int openMode = ((_Mode & 1) != 0) ? 0 : 4;
		if ((_Mode & 2) == 0)
		{
			openMode |= 2;
		}
		if ((_Mode & 8) != 0)
		{
			openMode |= 8;
		}
		if ((_Mode & 4) != 0)
		{
			openMode |= 16;
		}
		return openMode;
	}

	internal unsafe static void CompatibleIterator(std.iy* self, std.iy* _Right)
	{
	}

	internal unsafe static std.bo* GetAllocatorConst(std.bm* self)
	{
		return (std.bo*)self;
	}

	internal unsafe static ulong MaxSize(std.bo* allocator)
	{
		return ulong.MaxValue / 32;
	}

	internal unsafe static std.kf* GetAllocator(std.kl* self)
	{
		return (std.kf*)self;
	}

	internal unsafe static std.kf* GetAllocatorConst(std.kl* self)
	{
		return (std.kf*)self;
	}

	/// <summary>
	/// Stores dwe's result in the first 8 bytes. BuyNode and CreateNode later read that same field
	/// and pass it to edg, so this must run before they do.
	/// </summary>
	internal unsafe static void CreateHead(std.ju* self)
	{
		*(long*)self = (long)dwe((std.kf*)self);
	}

	internal unsafe static std.km* GetAllocator(std.jv* self)
	{
		return (std.km*)self;
	}

	internal unsafe static std.kn* GetAllocator(std.hv* self)
	{
		return (std.kn*)self;
	}

	internal unsafe static std.kp* CopyConstruct(std.kp* self, std.kp* _Al)
	{
		return self;
	}

	/// <summary>
	/// _Count is a byte count here. The char overload further down multiplies its count by 2.
	/// </summary>
	internal unsafe static sbyte* CopyChars(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		memmove(_First1, _First2, _Count);
		return _First1;
	}

	internal unsafe static std.bo* GetAllocatorConst(std.br* self)
	{
		return (std.bo*)self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.gs* self, std.gs* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.gs* self, std.gs* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static std.km* GetAllocator(std.ks* self)
	{
		return (std.km*)self;
	}

	internal unsafe static std.kn* GetAllocator(std.kt* self)
	{
		return (std.kn*)self;
	}

	internal unsafe static std.kr* Initialize(std.kr* self, std.jx* _Pnode, std.jy* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal unsafe static void VerifyRange(sbyte** _First, sbyte** _Last)
	{
	}

	/// <summary>
	/// Swaps the two 8-byte pointer values through a temporary, so the pointed-to text is not
	/// moved.
	/// </summary>
	internal unsafe static void Swap(sbyte** _Left, sbyte** _Right)
	{
		sbyte* temp = (sbyte*)(*(long*)_Left);
		*(long*)_Left = *(long*)_Right;
		*(long*)_Right = (long)temp;
	}

	internal unsafe static void Swap(uint* _Left, uint* _Right)
	{
		uint temp = (uint)(*(int*)_Left);
		*(int*)_Left = *(int*)_Right;
		*(int*)_Right = (int)temp;
	}

	internal unsafe static void Swap(ulong* _Left, ulong* _Right)
	{
		ulong temp = (ulong)(*(long*)_Left);
		*(long*)_Left = *(long*)_Right;
		*(long*)_Right = (long)temp;
	}

	/// <summary>
	/// Both ends are inclusive and compared as double. InRange(5.0, 0, 5) is true and InRange(5.5,
	/// 0, 5) is false, and NaN fails both tests and returns false. The other InRange overloads
	/// differ only in the integer types of their bounds.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InRange(double value, int min, int max)
	{
		return value >= (double)min && value <= (double)max;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InRange(double value, int min, uint max)
	{
		return value >= (double)min && value <= (double)max;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InRange(double value, long min, long max)
	{
		return value >= (double)min && value <= (double)max;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InRange(double value, int min, ulong max)
	{
		return value >= (double)min && value <= (double)max;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsText(std.bp* _Left, sbyte* _Right)
	{
		return dxc(_Left, _Right);
	}

	internal unsafe static sbyte* Dereference(sbyte** _It)
	{
		return (sbyte*)(*(long*)_It);
	}

	internal unsafe static std.kv* SetFirstChar(std.kv* self, sbyte _Ch)
	{
		*(sbyte*)self = _Ch;
		return self;
	}

	/// <summary>
	/// Compares the pointed-to addresses as unsigned numbers. On equal values _Left is returned,
	/// matching the tie rule of Max(ulong*).
	/// </summary>
	internal unsafe static sbyte** Max(sbyte** _Left, sbyte** _Right)
	{
		sbyte** result;
		if ((ulong)(*(long*)_Left) >= (ulong)(*(long*)_Right))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static std.ie* Forward(std.ie* _Val)
	{
		return _Val;
	}

	internal unsafe static std.bp* Forward(std.bp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.cu* Forward(std.cu* _Val)
	{
		return _Val;
	}

	internal unsafe static std.bo* Forward(std.bo* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Stores the new value and returns the old one. If *_Val held A and *_New_val holds B, *_Val
	/// ends as B and A is returned.
	/// </summary>
	internal unsafe static std.bp* Exchange(std.bp** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (std.bp*)oldValue;
	}

	internal unsafe static std.la* Forward(std.la* _Val)
	{
		return _Val;
	}

	internal unsafe static Json.PathArgument* Forward(Json.PathArgument* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.lb* Forward(std.lb* _Val)
	{
		return _Val;
	}

	internal unsafe static Json.PathArgument** Forward(Json.PathArgument** _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte* ToAddress(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.hu* Move(std.hu* _Val)
	{
		return _Val;
	}

	internal unsafe static std.hy* Forward(std.hy* _Val)
	{
		return _Val;
	}

	internal unsafe static sbyte* Move(sbyte* _Val)
	{
		return _Val;
	}

	internal unsafe static std.jy* Forward(std.jy* _Val)
	{
		return _Val;
	}

	internal unsafe static std.jy* Move(std.jy* _Val)
	{
		return _Val;
	}

	internal unsafe static std.gs* Forward(std.gs* _It)
	{
		return _It;
	}

	internal unsafe static void DestroyRange(Json.PathArgument** _First, Json.PathArgument** _Last, std.kn* _Al)
	{
	}

	internal unsafe static std.bp* Move(std.bp* _Val)
	{
		return _Val;
	}

	internal unsafe static void Swap(sbyte* _Left, sbyte* _Right)
	{
		sbyte temp = *_Left;
		*_Left = *_Right;
		*_Right = temp;
	}

	[SpecialName]
	internal unsafe static std.bo* Assign(std.bo* self, std.bo* other)
	{
		return self;
	}

	internal unsafe static std.kv* StoreChar(std.kv* self, sbyte _Ch)
	{
		*(sbyte*)self = _Ch;
		return self;
	}

	internal unsafe static std.bo* Initialize(std.bo* self)
	{
		return self;
	}

	/// <summary>
	/// Copies the node pointer unchanged, since both iterator kinds hold just that pointer.
	/// </summary>
	internal unsafe static std.kr* ToUnchecked(std.gi* self, std.kr* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	/// <summary>
	/// Ignores self and orders the two keys with dic.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLess(std.kg* self, Json.Value.CZString* _Left, Json.Value.CZString* _Right)
	{
		return dic(_Left, _Right);
	}

	internal unsafe static std.kg* GetComparator(std.ju* self)
	{
		return (std.kg*)self;
	}

	internal unsafe static std.kg* GetComparator(std.ju* self, std.kg* result)
	{
		return result;
	}

	internal unsafe static std.gs* Begin(std.ju* self, std.gs* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static std.jx* Allocate(std.kf* self, ulong _Count)
	{
		if (_Count > ulong.MaxValue / 88)
		{
			cwo();
		}
		ulong num = _Count * 88;
		void* result;
		if (num == 0uL)
		{
			result = null;
		}
		else if (num >= 4096)
		{
			result = cwp(num);
		}
		else
		{
			result = @new(num);
		}
		return (std.jx*)result;
	}

	internal unsafe static std.km* Initialize(std.km* self)
	{
		return self;
	}

	internal unsafe static std.kn* Initialize(std.kn* self)
	{
		return self;
	}

	internal unsafe static sbyte* GetStringPointer(std.bp* self)
	{
		return cwy((std.cv*)self);
	}

	internal unsafe static std.kg* GetComparator(std.lc* self)
	{
		return (std.kg*)self;
	}

	internal unsafe static sbyte** Forward(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static uint* Forward(uint* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Json.Value.ValueHolder* Forward(Json.Value.ValueHolder* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ulong* Forward(ulong* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Json.Value.CZString* GetKey(std.hu* _Val)
	{
		return (Json.Value.CZString*)_Val;
	}

	internal unsafe static Json.Value.CZString* Forward(Json.Value.CZString* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Json.Value* Forward(Json.Value* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.hu* AddressOf(std.hu* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bp* AllocateAtLeast(std.bo* _Al, ulong* _Count)
	{
		return Allocate(_Al, (ulong)(*(long*)_Count));
	}

	internal unsafe static std.bp* Dereference(std.bp** _It)
	{
		return (std.bp*)(*(long*)_It);
	}

	internal unsafe static std.bp* AddressOf(std.bp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bp* ToAddress(std.bp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bo* Move(std.bo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bp** AddressOf(std.bp** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.kf* Forward(std.kf* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.jx* Exchange(std.jx** _Val, std.jx** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (std.jx*)oldValue;
	}

	internal unsafe static void FreeNode(std.kf* _Al, std.jx* _Ptr)
	{
		delete((void*)_Ptr, 88uL);
	}

	internal unsafe static Json.PathArgument* Move(Json.PathArgument* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Json.PathArgument* AddressOf(Json.PathArgument* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Json.PathArgument** Move(Json.PathArgument** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void VerifyRange(std.gs* _First, std.gs* _Last)
	{
	}

	internal unsafe static std.kg* Forward(std.kg* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std._Zero_then_variadic_args_t* Forward(std._Zero_then_variadic_args_t* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Json.PathArgument* Unfancy(Json.PathArgument* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void ConstructAt(std.jx** _Obj, std.jx** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	/// <summary>
	/// Passes 0 as dzh's second argument. DestroyAndDelete shows that bit 0 of such flags decides
	/// freeing for its own object.
	/// </summary>
	internal unsafe static void DestroyValue(std.kf* allocator, std.hu* _Ptr)
	{
		dzh(_Ptr, 0u);
	}

	internal unsafe static sbyte* AddressOf(sbyte* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Uses the same overflow guard as Allocate(std.kf*). A count of 3 gives 264 bytes.
	/// </summary>
	internal static ulong TreeNodeArrayBytes(ulong _Count)
	{
		if (_Count > ulong.MaxValue / 88)
		{
			cwo();
		}
		return _Count * 88;
	}

	internal unsafe static void OrphanRange(std.bm* self, std.bp* first, std.bp* last)
	{
	}

	internal unsafe static std.bp* Allocate(std.bo* self, ulong _Count)
	{
		if (_Count > ulong.MaxValue / 32)
		{
			cwo();
		}
		ulong num = _Count * 32;
		void* result;
		if (num == 0uL)
		{
			result = null;
		}
		else if (num >= 4096)
		{
			result = cwp(num);
		}
		else
		{
			result = @new(num);
		}
		return (std.bp*)result;
	}

	internal unsafe static std.kf* Initialize(std.kf* self)
	{
		return self;
	}

	internal unsafe static void OrphanRange(std.jv* self, Json.PathArgument* first, Json.PathArgument* last)
	{
	}

	/// <summary>
	/// 461168601842738790 is ulong.MaxValue / 40 rounded down, the largest count of 40-byte
	/// elements whose size fits in a ulong. Allocate(std.km*) checks the same bound.
	/// </summary>
	internal unsafe static ulong MaxSize(std.jv* self)
	{
		return 461168601842738790uL;
	}

	internal unsafe static void OrphanRange(std.hv* self, Json.PathArgument** first, Json.PathArgument** last)
	{
	}

	internal unsafe static ulong MaxSize(std.hv* self)
	{
		return ulong.MaxValue / 8;
	}

	internal unsafe static std.km* GetAllocatorConst(std.jv* self)
	{
		return (std.km*)self;
	}

	internal unsafe static ulong MaxSize(std.km* allocator)
	{
		return 461168601842738790uL;
	}

	internal unsafe static std.kn* GetAllocatorConst(std.hv* self)
	{
		return (std.kn*)self;
	}

	internal unsafe static ulong MaxSize(std.kn* allocator)
	{
		return ulong.MaxValue / 8;
	}

	internal unsafe static std.km* GetAllocatorConst(std.ks* self)
	{
		return (std.km*)self;
	}

	internal unsafe static std.kn* GetAllocatorConst(std.kt* self)
	{
		return (std.kn*)self;
	}

	internal unsafe static std.gs* Move(std.gs* _It)
	{
		return _It;
	}

	internal unsafe static std.gs* Seek(std.gs* _It, std._Distance_unknown _Off)
	{
		return _It;
	}

	internal unsafe static std.jx** Forward(std.jx** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Hands the copy to fkp. ConstructElement uses the same call, while MoveElement goes through
	/// dqh.
	/// </summary>
	internal unsafe static void ConstructAt(std.bp* _Obj, std.bp* value)
	{
		fkp(_Obj, value);
	}

	internal unsafe static void ConstructElement(std.bo* allocator, std.bp* _Ptr, std.bp* value)
	{
		fkp(_Ptr, value);
	}

	internal unsafe static void MoveElement(std.bo* allocator, std.bp* _Ptr, std.bp* value)
	{
		dqh(_Ptr, value);
	}

	internal unsafe static std.kg* Move(std.kg* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std._One_then_variadic_args_t* Forward(std._One_then_variadic_args_t* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void Destroy(std.jx** _Obj)
	{
	}

	internal unsafe static Json.PathArgument* AllocateAtLeast(std.km* _Al, ulong* _Count)
	{
		return Allocate(_Al, (ulong)(*(long*)_Count));
	}

	internal unsafe static Json.PathArgument* Dereference(Json.PathArgument** _It)
	{
		return (Json.PathArgument*)(*(long*)_It);
	}

	internal unsafe static void ConstructAt(Json.PathArgument** _Obj, Json.PathArgument** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static Json.PathArgument** AllocateAtLeast(std.kn* _Al, ulong* _Count)
	{
		return Allocate(_Al, (ulong)(*(long*)_Count));
	}

	internal unsafe static Json.PathArgument** Unfancy(Json.PathArgument** _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void ConstructElement(std.kn* allocator, Json.PathArgument** _Ptr, Json.PathArgument** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal unsafe static Json.PathArgument** Dereference(Json.PathArgument*** _It)
	{
		return (Json.PathArgument**)(*(long*)_It);
	}

	internal unsafe static std.jx** ToAddress(std.jx** _Val)
	{
		return _Val;
	}

	internal unsafe static std.jx** Move(std.jx** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Uses the same overflow guard as Allocate(std.bo*). A count of 4 gives 128 bytes.
	/// </summary>
	internal static ulong StringArrayBytes(ulong _Count)
	{
		if (_Count > ulong.MaxValue / 32)
		{
			cwo();
		}
		return _Count * 32;
	}

	internal unsafe static void DestroyIterator(std.lt* self)
	{
	}

	internal unsafe static Json.Value.CZString* ExtractKey(std.hu* _Val)
	{
		return (Json.Value.CZString*)_Val;
	}

	internal unsafe static std.hu* Dereference(std.gs* self)
	{
		return (std.hu*)(*(long*)self + 32L);
	}

	internal unsafe static Json.PathArgument* Allocate(std.km* self, ulong _Count)
	{
		if (_Count > 461168601842738790uL)
		{
			cwo();
		}
		ulong num = _Count * 40;
		void* result;
		if (num == 0uL)
		{
			result = null;
		}
		else if (num >= 4096)
		{
			result = cwp(num);
		}
		else
		{
			result = @new(num);
		}
		return (Json.PathArgument*)result;
	}

	/// <summary>
	/// Same bound and size split as Allocate(std.bn*), typed for arrays of Json.PathArgument
	/// pointers.
	/// </summary>
	internal unsafe static Json.PathArgument** Allocate(std.kn* self, ulong _Count)
	{
		if (_Count > ulong.MaxValue / 8)
		{
			cwo();
		}
		ulong num = _Count * 8;
		void* result;
		if (num == 0uL)
		{
			result = null;
		}
		else if (num >= 4096)
		{
			result = cwp(num);
		}
		else
		{
			result = @new(num);
		}
		return (Json.PathArgument**)result;
	}

	internal unsafe static void Reset(std.ly* self)
	{
		ecd((std.lw*)self);
	}

	/// <summary>
	/// 209622091746699450 is ulong.MaxValue / 88 rounded down, which matches the 88-byte node size.
	/// </summary>
	internal unsafe static ulong MaxSize(std.ju* self)
	{
		return 209622091746699450uL;
	}

	internal unsafe static ulong MaxSize(std.kf* allocator)
	{
		return 209622091746699450uL;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLess(std.hh* self, std.hu* _Left, std.hu* _Right)
	{
		return ecy(_Left, _Right);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLess(std.hi* self, std.hu* _Left, std.hu* _Right)
	{
		return ecz(_Left, _Right);
	}

	/// <summary>
	/// Passes the allocator view of self and the pointer in its first 8 bytes, which CreateHead
	/// set, to edg. CreateNode makes the same call.
	/// </summary>
	internal unsafe static std.jx* BuyNode(std.ju* self, std.hu* _Val)
	{
		return edg((std.kf*)self, (std.jx*)(*(long*)self), _Val);
	}

	internal unsafe static Json.PathArgument* ToAddress(Json.PathArgument* _Val)
	{
		return _Val;
	}

	internal unsafe static Json.PathArgument** ToAddress(Json.PathArgument** _Val)
	{
		return _Val;
	}

	internal unsafe static Json.PathArgument** GetValue(Json.PathArgument*** _Val)
	{
		return (Json.PathArgument**)(*(long*)_Val);
	}

	internal unsafe static std.jx* Exchange(std.jx** _Val, void** _New_val)
	{
		long oldValue = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (std.jx*)oldValue;
	}

	/// <summary>
	/// Uses the same overflow guard as Allocate(std.km*). A count of 5 gives 200 bytes.
	/// </summary>
	internal static ulong PathArgumentArrayBytes(ulong _Count)
	{
		if (_Count > 461168601842738790uL)
		{
			cwo();
		}
		return _Count * 40;
	}

	internal unsafe static void CopyAt(std.jx** _Obj, std.jx** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static std.jx* CreateNode(std.ju* self, std.hu* value)
	{
		return edg((std.kf*)self, (std.jx*)(*(long*)self), value);
	}

	internal unsafe static Json.PathArgument*** Forward(Json.PathArgument*** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std._Container_base0* GetContainer(std._Iterator_base0* self)
	{
		return null;
	}

	internal unsafe static std.cx* Forward(std.cx* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void Adopt(std._Iterator_base0* self, void* parent)
	{
	}

	internal unsafe static std.kp* Forward(std.kp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.kp* Move(std.kp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.ku* Forward(std.ku* _Val)
	{
		return _Val;
	}

	internal unsafe static void TakeContents(std.im* self, std.im* _Right)
	{
	}

	internal unsafe static char** Forward(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructAt(char** _Obj, char** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal static ulong StringLength(ulong _Len)
	{
		return _Len;
	}

	/// <summary>
	/// 9223372036854775807 is ulong.MaxValue / 2, the largest count of 2-byte chars whose size fits
	/// in a ulong. MaxSize(std.im*) returns one less than this.
	/// </summary>
	internal unsafe static ulong MaxSize(std.kp* allocator)
	{
		return 9223372036854775807uL;
	}

	internal unsafe static std.kp* GetAllocator(std.nc* self)
	{
		return (std.kp*)self;
	}

	internal unsafe static std.kp* GetAllocator(std.im* self)
	{
		return (std.kp*)self;
	}

	internal unsafe static ulong MaxSize(std.im* self)
	{
		return 9223372036854775806uL;
	}

	/// <summary>
	/// Uses the same overflow guard as Allocate(std.kp*). A count of 10 chars gives 20 bytes.
	/// </summary>
	internal static ulong CharArrayBytes(ulong _Count)
	{
		if (_Count > 9223372036854775807uL)
		{
			cwo();
		}
		return _Count * 2;
	}

	internal unsafe static char* Allocate(std.kp* self, ulong _Count)
	{
		if (_Count > 9223372036854775807uL)
		{
			cwo();
		}
		ulong num = _Count * 2;
		void* result;
		if (num == 0uL)
		{
			result = null;
		}
		else if (num >= 4096)
		{
			result = cwp(num);
		}
		else
		{
			result = @new(num);
		}
		return (char*)result;
	}

	internal unsafe static char* AllocateAtLeast(std.kp* _Al, ulong* _Count)
	{
		return Allocate(_Al, (ulong)(*(long*)_Count));
	}

	/// <summary>
	/// Allocates one element more than *_Capacity, then restores *_Capacity before returning, so
	/// the caller's value ends unchanged. A capacity of 15 allocates 16 chars, which is 32 bytes.
	/// </summary>
	internal unsafe static char* AllocateForCapacity(std.kp* _Al, ulong* _Capacity)
	{
		*(long*)_Capacity = *(long*)_Capacity + 1L;
		ulong count = (ulong)(*(long*)_Capacity);
		char* result = Allocate(_Al, count);
		*(long*)_Capacity = *(long*)_Capacity + -1L;
		return result;
	}

	internal unsafe static char** ToAddress(char** _Val)
	{
		return _Val;
	}

	internal unsafe static char** Move(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void CopyAt(char** _Obj, char** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static char* Unfancy(char* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.kp* GetAllocatorConst(std.nc* self)
	{
		return (std.kp*)self;
	}

	internal unsafe static std.kp* GetAllocatorConst(std.im* self)
	{
		return (std.kp*)self;
	}

	internal unsafe static void Destroy(char** _Obj)
	{
	}

	internal unsafe static void DestroyBuffer(std.ku._Bxty* self)
	{
	}

	internal unsafe static void ConstructBuffer(std.ku._Bxty* self)
	{
	}

	internal unsafe static void DestroyStringValue(std.ku* self)
	{
	}

	internal unsafe static void DestroyStringValue(std.nc* self)
	{
	}

	internal unsafe static void ConstructStringValue(std.ku* self)
	{
	}

	internal unsafe static void AssignChar(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	internal unsafe static std.cx* Initialize(std.cx* self)
	{
		return self;
	}

	internal unsafe static std._Fake_proxy_ptr_impl* ConstructProxyPointer(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return self;
	}

	internal unsafe static ulong MaxSize(std.cx* allocator)
	{
		return ulong.MaxValue;
	}

	internal unsafe static std.cx* GetAllocatorConst(std.cw* self)
	{
		return (std.cx*)self;
	}

	internal unsafe static std.cx* GetAllocatorConst(std.bp* self)
	{
		return (std.cx*)self;
	}

	internal unsafe static ulong* Max(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		if ((ulong)(*(long*)_Left) >= (ulong)(*(long*)_Right))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static ulong MaxSize(std.bp* self)
	{
		return 9223372036854775807uL;
	}

	internal static ulong ByteArrayBytes(ulong _Count)
	{
		return _Count;
	}

	internal unsafe static sbyte* Allocate(std.cx* self, ulong _Count)
	{
		void* result;
		if (_Count == 0uL)
		{
			result = null;
		}
		else if (_Count >= 4096)
		{
			result = cwp(_Count);
		}
		else
		{
			result = @new(_Count);
		}
		return (sbyte*)result;
	}

	internal unsafe static sbyte* AllocateAtLeast(std.cx* _Al, ulong* _Count)
	{
		return Allocate(_Al, (ulong)(*(long*)_Count));
	}

	/// <summary>
	/// Same one-extra-element rule as the char version. A capacity of 4095 asks for 4096 bytes and
	/// so takes the cwp path.
	/// </summary>
	internal unsafe static sbyte* AllocateForCapacity(std.cx* _Al, ulong* _Capacity)
	{
		*(long*)_Capacity = *(long*)_Capacity + 1L;
		ulong count = (ulong)(*(long*)_Capacity);
		sbyte* result = Allocate(_Al, count);
		*(long*)_Capacity = *(long*)_Capacity + -1L;
		return result;
	}

	internal unsafe static sbyte** Move(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructAt(sbyte** _Obj, sbyte** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static void ReleaseProxyPointer(std._Fake_proxy_ptr_impl* self)
	{
	}

	internal unsafe static void* @new(ulong size, void* _Where, ab.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static std.cx* Move(std.cx* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.cx* AddressOf(std.cx* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.cv* Forward(std.cv* _Val)
	{
		return _Val;
	}

	internal unsafe static void SwapProxy(std._Container_base0* self, std._Container_base0* other)
	{
	}

	internal unsafe static void TakeContents(std.bp* self, std.bp* _Right)
	{
	}

	internal unsafe static sbyte** ToAddress(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static sbyte** AddressOf(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void CopyAt(sbyte** _Obj, sbyte** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static void ConstructStringValue(std.cv* self)
	{
	}

	/// <summary>
	/// Handle slot for an INetworkConnectionHandler sink, used in the same create, set, get and
	/// free order.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.INetworkConnectionHandler GetRootTarget(nw* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.INetworkConnectionHandler)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.INetworkConnectionHandler ConvertRootTarget(nw* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.INetworkConnectionHandler)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static nw* SetRootTarget(nw* self, ZOOM_SDK_WRAP.INetworkConnectionHandler target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(nw* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static nw* CreateRoot(nw* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Stores ehb's result in the first 8 bytes. FreeHelper passes it to free when non-zero and
	/// GetText returns it, so the buffer must be C-heap memory.
	/// </summary>
	internal unsafe static ZOOM_SDK_WRAP.PlatformString2CharHelper* Initialize(ZOOM_SDK_WRAP.PlatformString2CharHelper* self, string str)
	{
		*(long*)self = (long)ehb(self, str);
		return self;
	}

	internal unsafe static void FreeHelper(ZOOM_SDK_WRAP.PlatformString2CharHelper* self)
	{
		ulong buffer = (ulong)(*(long*)self);
		if (buffer != 0uL)
		{
			free((void*)buffer);
		}
	}

	internal unsafe static sbyte* GetText(ZOOM_SDK_WRAP.PlatformString2CharHelper* self)
	{
		return (sbyte*)(*(long*)self);
	}

	/// <summary>
	/// Handle slot for an ISDKCB4MultiProcess sink. ConvertRootTarget below returns the same
	/// object.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.ISDKCB4MultiProcess GetRootTarget(ny* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.ISDKCB4MultiProcess)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static ZOOM_SDK_WRAP.ISDKCB4MultiProcess ConvertRootTarget(ny* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (ZOOM_SDK_WRAP.ISDKCB4MultiProcess)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ny* SetRootTarget(ny* self, ZOOM_SDK_WRAP.ISDKCB4MultiProcess target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(ny* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static ny* CreateRoot(ny* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	internal unsafe static std.kp* Initialize(std.kp* self)
	{
		return self;
	}

	internal unsafe static char* GetChars(std.im* self)
	{
		return edx((std.ku*)self);
	}

	/// <summary>
	/// _Count counts characters, so memmove gets _Count * 2 bytes. For example, 5 chars move 10
	/// bytes.
	/// </summary>
	internal unsafe static char* CopyChars(char* _First1, char* _First2, ulong _Count)
	{
		memmove(_First1, _First2, _Count * 2);
		return _First1;
	}

	internal unsafe static void* @new(ulong size, void* _Where, h.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void DestroyExceptionPtr(std.exception_ptr* self)
	{
		__ExceptionPtrDestroy(self);
	}

	/// <summary>
	/// Copies only the first 8 bytes of _Right into self.
	/// </summary>
	internal unsafe static std._Iterator_base12* CopyIterator(std._Iterator_base12* self, std._Iterator_base12* _Right)
	{
		*(long*)self = *(long*)_Right;
		return self;
	}

	[SpecialName]
	internal unsafe static std.kp* Assign(std.kp* self, std.kp* other)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static std.cx* Assign(std.cx* self, std.cx* other)
	{
		return self;
	}

	/// <summary>
	/// Null stays null. Otherwise new string reads up to the first zero char, so wch must be
	/// zero-terminated.
	/// </summary>
	internal unsafe static string ToManagedString(char* wch)
	{
		if (wch != null)
		{
			return new string(wch);
		}
		return null;
	}

	/// <summary>
	/// The four named values map one to one. Any other native value becomes VideoRenderElement_None
	/// instead of throwing; ToNativeElementType applies the same rule in the other direction.
	/// </summary>
	internal static ZOOM_SDK_WRAP.VideoRenderElementType ToWrapperElementType(ZOOMSDK.VideoRenderElementType inputType)
	{
		ZOOM_SDK_WRAP.VideoRenderElementType result;
		if (inputType == ZOOMSDK.VideoRenderElementType.VideoRenderElement_ACTIVE)
		{
			result = ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_ACTIVE;
		}
		else if (inputType == ZOOMSDK.VideoRenderElementType.VideoRenderElement_None)
		{
			result = ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_None;
		}
		else if (inputType == ZOOMSDK.VideoRenderElementType.VideoRenderElement_NORMAL)
		{
			result = ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_NORMAL;
		}
		else if (inputType == ZOOMSDK.VideoRenderElementType.VideoRenderElement_PRVIEW)
		{
			result = ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_PRVIEW;
		}
		else
		{
			result = ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_None;
		}
		return result;
	}

	internal static ZOOMSDK.VideoRenderElementType ToNativeElementType(ZOOM_SDK_WRAP.VideoRenderElementType inputType)
	{
		ZOOMSDK.VideoRenderElementType result;
		if (inputType == ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_ACTIVE)
		{
			result = ZOOMSDK.VideoRenderElementType.VideoRenderElement_ACTIVE;
		}
		else if (inputType == ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_None)
		{
			result = ZOOMSDK.VideoRenderElementType.VideoRenderElement_None;
		}
		else if (inputType == ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_NORMAL)
		{
			result = ZOOMSDK.VideoRenderElementType.VideoRenderElement_NORMAL;
		}
		else if (inputType == ZOOM_SDK_WRAP.VideoRenderElementType.VideoRenderElement_PRVIEW)
		{
			result = ZOOMSDK.VideoRenderElementType.VideoRenderElement_PRVIEW;
		}
		else
		{
			result = ZOOMSDK.VideoRenderElementType.VideoRenderElement_None;
		}
		return result;
	}

	/// <summary>
	/// Maps the four named data types one to one. Anything else becomes VideoRenderData_None, and
	/// ToNativeDataType mirrors this rule.
	/// </summary>
	internal static ZOOM_SDK_WRAP.VideoRenderDataType ToWrapperDataType(ZOOMSDK.VideoRenderDataType inputType)
	{
		ZOOM_SDK_WRAP.VideoRenderDataType result;
		if (inputType == ZOOMSDK.VideoRenderDataType.VideoRenderData_Avatar)
		{
			result = ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_Avatar;
		}
		else if (inputType == ZOOMSDK.VideoRenderDataType.VideoRenderData_None)
		{
			result = ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_None;
		}
		else if (inputType == ZOOMSDK.VideoRenderDataType.VideoRenderData_ScreenName)
		{
			result = ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_ScreenName;
		}
		else if (inputType == ZOOMSDK.VideoRenderDataType.VideoRenderData_Video)
		{
			result = ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_Video;
		}
		else
		{
			result = ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_None;
		}
		return result;
	}

	internal static ZOOMSDK.VideoRenderDataType ToNativeDataType(ZOOM_SDK_WRAP.VideoRenderDataType inputType)
	{
		ZOOMSDK.VideoRenderDataType result;
		if (inputType == ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_Avatar)
		{
			result = ZOOMSDK.VideoRenderDataType.VideoRenderData_Avatar;
		}
		else if (inputType == ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_None)
		{
			result = ZOOMSDK.VideoRenderDataType.VideoRenderData_None;
		}
		else if (inputType == ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_ScreenName)
		{
			result = ZOOMSDK.VideoRenderDataType.VideoRenderData_ScreenName;
		}
		else if (inputType == ZOOM_SDK_WRAP.VideoRenderDataType.VideoRenderData_Video)
		{
			result = ZOOMSDK.VideoRenderDataType.VideoRenderData_Video;
		}
		else
		{
			result = ZOOMSDK.VideoRenderDataType.VideoRenderData_None;
		}
		return result;
	}

	/// <summary>
	/// Widens count to ulong and forwards to the overload that takes a ulong count.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	/// <summary>
	/// Wraps both exceptions so that neither is lost when clean-up fails during a load that was
	/// already failing.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new b.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new b.ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// InitializeUninitializer registers DomainUnload through this method.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Returns false while __scrt_native_dllmain_reason is 0 or 1, and true for every other value.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		uint reason = __scrt_native_dllmain_reason;
		switch (reason)
		{
			case 0:
			case 1:
				return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when ekg holds and cly is false, or when ekh holds, cme is false and the native
	/// start-up state is still uninitialized. UninitializeDefaultDomain clears cly and cme, so
	/// after it runs this can become true again.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		return (ekg() && !cly) || (ekh() && !cme && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetInitializationFlag()
	{
		return clw;
	}

	/// <summary>
	/// Each Reset method here returns one start-up field to its starting value: 0, false or
	/// b.Progress.NotStarted.
	/// </summary>
	internal static void ResetDomainInitialized()
	{
		domainInitialized = 0;
	}

	internal static void ResetDomainUninitialized()
	{
		domainUninitialized = 0;
	}

	internal static void ResetDefaultDomainFlag()
	{
		isDefaultDomain = false;
	}

	internal static void ResetPerProcessProgress()
	{
		perProcessProgress = b.Progress.NotStarted;
	}

	internal static void ResetVtablesProgress()
	{
		vtablesProgress = b.Progress.NotStarted;
	}

	internal static void ResetPerAppDomainProgress()
	{
		perAppDomainProgress = b.Progress.NotStarted;
	}

	internal static void ResetNativeProgress()
	{
		nativeProgress = b.Progress.NotStarted;
	}

	/// <summary>
	/// Stores this step's message before calling ekk, so any catch that reads GetRootTarget(qm*)
	/// after a failure, as InitializeModule's does, reports the message for this step.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(b.LanguageSupport* self)
	{
		SetRootTarget((qm*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ekk();
	}

	/// <summary>
	/// Sets the message for this stage, then registers DomainUnload, so a failure during
	/// registration is reported with the unload-registration text.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(b.LanguageSupport* self)
	{
		SetRootTarget((qm*)self, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	[SecurityCritical]
	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback and clears cly. Only when cmb was set does it call _cexit, reset the
	/// native start-up state to uninitialized and clear cmb. cme is cleared in every case.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		cly = false;
		if (cmb)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			cmb = false;
		}
		cme = false;
		return 0;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object sender, EventArgs args)
	{
		// Both checks are needed. A domain that never finished initializing is skipped, and
		// Interlocked.Exchange lets only the first caller through even when several unload events
		// race.
		if (domainInitialized != 0 && Interlocked.Exchange(ref domainUninitialized, 1) == 0)
		{
			// clz counts initialized domains. The call that takes it to 0 runs elb after its own
			// app-domain exit callbacks, so elb runs after the last domain's callbacks.
			bool isLastDomain = Interlocked.Decrement(ref clz) == 0;
			UninitializeAppDomain();
			if (isLastDomain)
			{
				elb();
			}
		}
	}

	/// <summary>
	/// Undoes the count that InitializeModule took for this domain, using the same steps as
	/// DomainUnload. A failure here is thrown as a nested module-load exception that carries both
	/// innerException and the new exception.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Cleanup(b.LanguageSupport* self, Exception innerException)
	{
		try
		{
			bool isLastDomain = Interlocked.Decrement(ref clz) == 0;
			UninitializeAppDomain();
			if (isLastDomain)
			{
				elb();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
	}

	/// <summary>
	/// The first 8 bytes of b.LanguageSupport hold a GCHandle slot for the current failure message.
	/// This method creates that slot, and DestroyLanguageSupport frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* self)
	{
		CreateRoot((qm*)self);
		return self;
	}

	[SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(b.LanguageSupport* self)
	{
		FreeRoot((qm*)self);
	}

	/// <summary>
	/// Start-up sequence: set the generic failure message, count this domain in clz, then run eky.
	/// If anything throws, the count is undone and a module-load exception carrying the current
	/// message is thrown.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void InitializeModule(b.LanguageSupport* self)
	{
		bool domainCounted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetRootTarget((qm*)self, "The C++ module failed to load.\n");
			// Incrementing clz inside the finally of an empty try, under a constrained region,
			// keeps the increment and the domainCounted flag together even if the thread is
			// aborted. So the catch never undoes a count that was not taken, and never misses one
			// that was.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref clz);
				domainCounted = true;
			}
			eky(self);
		}
		catch (Exception exception)
		{
			// The count is undone only if it was taken. A failure in the first SetRootTarget
			// leaves clz untouched.
			if (domainCounted)
			{
				Cleanup(self, exception);
			}
			// The message is whatever text the slot held when the exception was thrown, so the
			// last step that called SetRootTarget(qm*) names the failing stage.
			ThrowModuleLoadException(GetRootTarget((qm*)self), exception);
		}
	}

	/// <summary>
	/// Unlike the event-sink slots, this slot holds a string, so a non-string target makes the cast
	/// throw.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetRootTarget(qm* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		return (string)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static qm* SetRootTarget(qm* self, string target)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtrPointer;
		gCHandle.Target = target;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeRoot(qm* self)
	{
		IntPtr intPtrPointer = new IntPtr(*(long*)self);
		((GCHandle)intPtrPointer).Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static qm* CreateRoot(qm* self)
	{
		IntPtr intPtrPointer = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtrPointer.ToPointer();
		return self;
	}

	/// <summary>
	/// Returns a boxed GCHandle when lockHandle is set and null otherwise. The ValueType return
	/// type lets both cases share one signature.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockHandle != null)
		{
			IntPtr intPtrPointer = new IntPtr(lockHandle);
			return GCHandle.FromIntPtr(intPtrPointer);
		}
		return null;
	}

	/// <summary>
	/// Clears the stored handle before passing the new object to eln, so GetLockHandle returns null
	/// until lockHandle is set again.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void SetLockObject(object value)
	{
		lockHandle = null;
		eln(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool LockExists()
	{
		return elo() != null;
	}

	/// <summary>
	/// When no lock object exists yet, a new one is stored and the count restarts at 0 before the
	/// increment, so the first reference always leaves lockRefCount at 1.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		if (!LockExists())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount = lockRefCount + 1;
	}

	/// <summary>
	/// When the count reaches 0 the lock is passed to elp. For example, two AddLockReference calls
	/// need two releases before that happens.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		lockRefCount = lockRefCount - 1;
		if (lockRefCount == 0)
		{
			elp();
		}
	}

	/// <summary>
	/// Calls Monitor.Enter on the object that elo returns. Monitor.Enter throws
	/// ArgumentNullException for null, which TryEnterLock avoids by checking LockExists first.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		Monitor.Enter(elo());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(elo());
	}

	/// <summary>
	/// Returns true only when it actually entered. A caller should call TryExitLock only after a
	/// true result so that Enter and Exit stay paired.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool entered = false;
		if (LockExists())
		{
			EnterLock();
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if (LockExists())
		{
			ExitLock();
			exited = true;
		}
		return exited;
	}

	/// <summary>
	/// Adds a reference, creating the lock if needed, and reports whether a lock object now exists.
	/// Each call must be balanced by ReleaseLock.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		AddLockReference();
		return LockExists();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLock()
	{
		ReleaseLockReference();
	}

	/// <summary>
	/// On success it reserves 256 bytes of unmanaged memory, 32 entries of 8 bytes, stores the
	/// encoded address in both cny and coc so the list starts empty, sets cnz to 32 and returns 1.
	/// If InitializeLock reports no lock, it allocates nothing and returns 0.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool expected = true;
		int result = 0;
		// expected is true, so this is the same as testing InitializeLock() directly.
		if (InitializeLock() == expected)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			cny = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			coc = cny;
			cnz = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m but for the __onexit*_app_domain fields. It returns 1 even when
	/// InitializeLock fails and nothing is allocated.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock() == true)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	/// <summary>
	/// Widens count to ulong and forwards to the overload that takes a ulong count, passing both
	/// the constructor and the destructor.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void __ehvec_ctor(void* ptr, ulong size, int count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
	{
		__ehvec_ctor(ptr, size, (ulong)count, constructor, destructor);
	}

	/// <summary>
	/// Returns the handle of the module that defines b.ThisModule. ResolveMethodPointer looks up
	/// method tokens in this module.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer's numeric value is taken as a method metadata token. It is resolved against this
	/// module, and the method's native entry point is returned as a function pointer.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		// Only the low 32 bits of the value survive the int cast, which is the width of a metadata
		// token.
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
		return (delegate*<void*>)runtimeMethodHandle.GetFunctionPointer().ToPointer();
	}
}
