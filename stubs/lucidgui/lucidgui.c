/* Stand-in for the graphics driver's GUI library (a device that can't be had here).
 * GUI_getVendorMask gives the GPU vendor as a bit position, taken from the environment
 * variable LUCID_GPU_VENDOR (0 when unset). */
#include <stdlib.h>

int GUI_getVendorMask(void)
{
    const char *vendor = getenv("LUCID_GPU_VENDOR");
    return vendor ? atoi(vendor) : 0;
}
