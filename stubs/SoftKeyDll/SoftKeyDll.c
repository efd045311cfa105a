/*
 * Stand-in for the licence library "SoftKeyDll.dll" that SoftKey imports. It always refuses:
 * every call returns a non-zero (failure) result, gives zero in its outputs and stores nothing.
 */
int SOFTKEY_GetInstCode(const char *appName, const char *hwSignature, unsigned int *instCode)
{
    if (instCode) *instCode = 0;
    return 1;
}

int SOFTKEY_CheckLite(const char *appName, const char *hwSignature, unsigned int instKey)
{
    return 1;
}

int SOFTKEY_Read(const char *appName, const char *hwSignature, unsigned int *mode, unsigned int *count, unsigned int *expireDate)
{
    if (mode) *mode = 0;
    if (count) *count = 0;
    if (expireDate) *expireDate = 0;
    return 1;
}

int SOFTKEY_Write(const char *appName, const char *hwSignature, const char *wrapped)
{
    return 1;
}

int SOFTKEY_WriteEx(const char *appName, const char *hwSignature, unsigned int mode, unsigned int count, unsigned int expireDate, unsigned int instKey)
{
    return 1;
}
