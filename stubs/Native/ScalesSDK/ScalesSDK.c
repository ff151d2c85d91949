/* Stand-in for the 1+1 scale SDK ScalesSDK.dll (serial scale, OPO_* calls) used by 001 OnePlus1Scale.
   Built into libScalesSDK.so by stubs/Native/Native.targets.
   No scale on a serial port here: the gross weight on the platter, in kg, is the first number in the file
   named by the environment variable SCALESSDK_WEIGHT_FILE (default "scalessdk_weight.txt" in the current
   directory), written by the tester. OPO_Open succeeds when that file exists. The scale keeps its own zero
   and tare; capacity 15 kg, outside 0..15 kg the device field is 'F' (over range) with the signed weight.
   OPO_GetResult writes "device,stability,zero,direction,net,tare" ("->0<-" in the zero field at zero),
   net and tare each a number and its unit as the SDK gives them ("003.315 kg"), at most 255 characters (the
   caller's buffer holds 256). */
#include <stdio.h>
#include <stdlib.h>

static int is_open;
static double zero_offset, tare;

static const char *weight_file(void)
{
    const char *f = getenv("SCALESSDK_WEIGHT_FILE");
    return f && *f ? f : "scalessdk_weight.txt";
}

static int read_gross(double *gross)
{
    FILE *f = fopen(weight_file(), "r");
    int n;
    if (!f) return 0;
    n = fscanf(f, "%lf", gross);
    fclose(f);
    *gross -= zero_offset;
    return n == 1;
}

int OPO_Open(const char *port)
{
    FILE *f = fopen(weight_file(), "r");
    if (!f) return 0;
    fclose(f);
    is_open = 1;
    return 1;
}

int OPO_Close(void)
{
    if (!is_open) return 0;
    is_open = 0;
    return 1;
}

int OPO_GetResult(char *weightInfo)
{
    double gross, net;
    if (!is_open || !read_gross(&gross)) return 0;
    net = gross - tare;
    snprintf(weightInfo, 256, "%c,S,%s,,%07.3f kg,%07.3f kg", (gross < 0 || gross > 15) ? 'F' : 'S',
             (gross >= 0 && gross <= 15 && net == 0) ? "->0<-" : "", net, tare);
    return 1;
}

int OPO_Tare(void)
{
    double gross;
    if (!is_open || !read_gross(&gross) || gross < 0 || gross > 15) return 0;
    tare = gross;
    return 1;
}

int OPO_PreTare(void)
{
    return is_open;
}

int OPO_Zero(void)
{
    double gross;
    if (!is_open || !read_gross(&gross)) return 0;
    zero_offset += gross;
    tare = 0;
    return 1;
}

int OPO_SetAutoMode(void)
{
    return is_open;
}
