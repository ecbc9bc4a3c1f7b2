/* Stands in for the Objective-C runtime's objc_msgSend (/usr/lib/libobjc.dylib) that the Mac files
 * declare with [DllImport]. Every call is passed on to the managed AppKit stand-in
 * (Stubs.MacHost.AppKitHost), which answers by selector. The callers declare objc_msgSend with up to
 * two pointer-sized and two double arguments; those arrive in the first integer and floating-point
 * argument registers, so one signature reads them all. */
#include <stdint.h>

typedef intptr_t (*machost_dispatch)(intptr_t receiver, intptr_t selector, intptr_t arg1, intptr_t arg2, double d1, double d2);

static machost_dispatch dispatch_to;

void machost_set_dispatch(machost_dispatch fn)
{
    dispatch_to = fn;
}

intptr_t objc_msgSend(intptr_t receiver, intptr_t selector, intptr_t arg1, intptr_t arg2, double d1, double d2)
{
    return dispatch_to ? dispatch_to(receiver, selector, arg1, arg2, d1, d2) : 0;
}
