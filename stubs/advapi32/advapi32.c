/*
 * Stand-in for Windows' advapi32.dll SetServiceStatus, which DallaTor's service calls to report
 * its state to the Windows service control manager. There is no such manager here (mono-service
 * runs the service), so the report is accepted as the manager would accept it.
 */
typedef struct
{
    int dwServiceType;
    int dwCurrentState;
    int dwControlsAccepted;
    int dwWin32ExitCode;
    int dwServiceSpecificExitCode;
    int dwCheckPoint;
    int dwWaitHint;
} SERVICE_STATUS;

int SetServiceStatus(void *handle, SERVICE_STATUS *status)
{
    (void)handle;
    return status != 0;
}
