/* Stand-in for macOS: the native part, loaded with LD_PRELOAD.
   It answers dlopen of the macOS paths with itself, holds the objc_msgSend trampolines, and exports
   the C functions and data symbols of macOS. Each function jumps through a pointer that the managed
   part (MacErsatz.dll, a startup hook) fills through macos_starte at start. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

/* The functions that only forward to the managed part. */
#define INTERN(X) X(macos_suche) X(macos_suche_super)
#define FUNKTIONEN(X) X(objc_getClass) X(sel_registerName) X(objc_getProtocol) X(objc_allocateClassPair) \
    X(class_addMethod) X(class_addProtocol) X(objc_registerClassPair) \
    X(objc_autoreleasePoolPush) X(objc_autoreleasePoolPop) \
    X(CGColorSpaceCreateDeviceRGB) X(CGColorSpaceCreateWithName) X(CGColorSpaceRelease) \
    X(CGBitmapContextCreate) X(CGBitmapContextGetData) X(CGBitmapContextCreateImage) \
    X(CGContextRelease) X(CGImageRelease) \
    X(NSAccessibilityPostNotification) X(NSAccessibilityPostNotificationWithUserInfo) \
    X(NSAccessibilityRoleDescription) X(dispatch_async_f) X(_Block_copy) X(_Block_release)

#define ZEIGER(n) __attribute__((used)) static void *z_##n;
INTERN(ZEIGER) FUNKTIONEN(ZEIGER)

/* Called by the managed part: gib(name) is the target of each forwarding function. */
#define SETZE(n) z_##n = gib(#n);
void macos_starte(void *(*gib)(const char *))
{
    INTERN(SETZE) FUNKTIONEN(SETZE)
}

#if defined(__x86_64__)
#define SPRUNG(n) "jmp *z_" #n "(%rip)\n"
#elif defined(__aarch64__)
#define SPRUNG(n) "adrp x16, z_" #n "\nldr x16, [x16, :lo12:z_" #n "]\nbr x16\n"
#endif

#define WEITER(n) __asm__(".text\n.globl " #n "\n.type " #n ",@function\n" #n ":\n" SPRUNG(n));
FUNKTIONEN(WEITER)

/* objc_msgSend, objc_msgSend_stret, objc_msgSendSuper: keep every argument register, ask
   macos_suche (receiver, selector) or macos_suche_super (objc_super*, selector) for the IMP, jump. */
#if defined(__x86_64__)
#define SICHERE "push %rax\npush %rdi\npush %rsi\npush %rdx\npush %rcx\npush %r8\npush %r9\nsub $128, %rsp\n" \
    "movdqa %xmm0, 0(%rsp)\nmovdqa %xmm1, 16(%rsp)\nmovdqa %xmm2, 32(%rsp)\nmovdqa %xmm3, 48(%rsp)\n" \
    "movdqa %xmm4, 64(%rsp)\nmovdqa %xmm5, 80(%rsp)\nmovdqa %xmm6, 96(%rsp)\nmovdqa %xmm7, 112(%rsp)\n"
#define HOLE "mov %rax, %r11\n" \
    "movdqa 0(%rsp), %xmm0\nmovdqa 16(%rsp), %xmm1\nmovdqa 32(%rsp), %xmm2\nmovdqa 48(%rsp), %xmm3\n" \
    "movdqa 64(%rsp), %xmm4\nmovdqa 80(%rsp), %xmm5\nmovdqa 96(%rsp), %xmm6\nmovdqa 112(%rsp), %xmm7\n" \
    "add $128, %rsp\npop %r9\npop %r8\npop %rcx\npop %rdx\npop %rsi\npop %rdi\npop %rax\n"
__asm__(".text\n"
    ".globl objc_msgSend\n.type objc_msgSend,@function\nobjc_msgSend:\n"
    "test %rdi, %rdi\njz 1f\n" SICHERE "call *z_macos_suche(%rip)\n" HOLE "jmp *%r11\n"
    "1: xor %eax, %eax\nxor %edx, %edx\npxor %xmm0, %xmm0\npxor %xmm1, %xmm1\nret\n"
    /* stret: result pointer in rdi, receiver rsi, selector rdx; nil zeroes 24 bytes (CMTime, and a
       CGRect whose caller zero-initialised it) and returns the pointer */
    ".globl objc_msgSend_stret\n.type objc_msgSend_stret,@function\nobjc_msgSend_stret:\n"
    "test %rsi, %rsi\njz 2f\n" SICHERE "mov %rsi, %rdi\nmov %rdx, %rsi\ncall *z_macos_suche(%rip)\n" HOLE "jmp *%r11\n"
    "2: xor %eax, %eax\nmov %rax, (%rdi)\nmov %rax, 8(%rdi)\nmov %rax, 16(%rdi)\nmov %rdi, %rax\nret\n"
    ".globl objc_msgSendSuper\n.type objc_msgSendSuper,@function\nobjc_msgSendSuper:\n"
    SICHERE "call *z_macos_suche_super(%rip)\n" HOLE "mov (%rdi), %rdi\njmp *%r11\n");
#elif defined(__aarch64__)
#define SICHERE "stp x29, x30, [sp, #-224]!\nmov x29, sp\nstp x0, x1, [sp, #16]\nstp x2, x3, [sp, #32]\n" \
    "stp x4, x5, [sp, #48]\nstp x6, x7, [sp, #64]\nstr x8, [sp, #80]\nstp q0, q1, [sp, #96]\n" \
    "stp q2, q3, [sp, #128]\nstp q4, q5, [sp, #160]\nstp q6, q7, [sp, #192]\n"
#define HOLE "mov x17, x0\nldp x0, x1, [sp, #16]\nldp x2, x3, [sp, #32]\nldp x4, x5, [sp, #48]\n" \
    "ldp x6, x7, [sp, #64]\nldr x8, [sp, #80]\nldp q0, q1, [sp, #96]\nldp q2, q3, [sp, #128]\n" \
    "ldp q4, q5, [sp, #160]\nldp q6, q7, [sp, #192]\nldp x29, x30, [sp], #224\n"
#define RUFE(n) "adrp x16, z_" #n "\nldr x16, [x16, :lo12:z_" #n "]\nblr x16\n"
__asm__(".text\n"
    ".globl objc_msgSend\n.type objc_msgSend,@function\n"
    ".globl objc_msgSend_stret\n.type objc_msgSend_stret,@function\nobjc_msgSend:\nobjc_msgSend_stret:\n"
    "cbz x0, 1f\n" SICHERE RUFE(macos_suche) HOLE "br x17\n"
    "1: mov x1, #0\nmovi d0, #0\nmovi d1, #0\nmovi d2, #0\nmovi d3, #0\nret\n"
    ".globl objc_msgSendSuper\n.type objc_msgSendSuper,@function\nobjc_msgSendSuper:\n"
    SICHERE RUFE(macos_suche_super) HOLE "ldr x0, [x0]\nbr x17\n");
#endif

/* Data symbols: the managed part writes the NSString constants and reads the addresses. */
void *kCGColorSpaceSRGB, *NSDefaultRunLoopMode, *NSRunLoopCommonModes, *NSPasteboardTypeString,
    *NSPasteboardTypeHTML, *NSPasteboardTypeRTF, *AVLayerVideoGravityResizeAspect,
    *AVLayerVideoGravityResizeAspectFill, *AVLayerVideoGravityResize;
void *_dispatch_main_q[16];
void *_NSConcreteStackBlock[32], *_NSConcreteMallocBlock[32];

/* 1 only on the initial thread, where .NET runs Main. */
int pthread_main_np(void)
{
    return syscall(SYS_gettid) == getpid();
}

typedef struct { int64_t wert; int32_t skala; uint32_t flags; int64_t epoche; } CMTime;

double CMTimeGetSeconds(CMTime t)
{
    if ((t.flags & 1) == 0 || (t.flags & 16))
        return __builtin_nan("");
    if (t.flags & 4)
        return __builtin_inf();
    if (t.flags & 8)
        return -__builtin_inf();
    return (double)t.wert / t.skala;
}

CMTime CMTimeMakeWithSeconds(double sekunden, int32_t skala)
{
    CMTime t = { (int64_t)(sekunden * skala + (sekunden < 0 ? -0.5 : 0.5)), skala, 1, 0 };
    return t;
}

/* dlopen of a macOS path gives this library's own handle; anything else goes to the real dlopen. */
void *dlopen(const char *pfad, int flags)
{
    static void *(*echt)(const char *, int);
    if (!echt)
        echt = (void *(*)(const char *, int))dlsym(RTLD_NEXT, "dlopen");
    if (pfad && ((strncmp(pfad, "/usr/lib/lib", 12) == 0 && strstr(pfad, ".dylib"))
            || strncmp(pfad, "/System/Library/Frameworks/", 27) == 0)) {
        Dl_info info;
        dladdr((void *)macos_starte, &info);
        return echt(info.dli_fname, RTLD_LAZY | RTLD_NOLOAD);
    }
    return echt(pfad, flags);
}
