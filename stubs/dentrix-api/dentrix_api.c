/*
 * Stand-in for Dentrix's native API library (Dentrix.API.dll), which ships with Dentrix and is
 * not to be had here. It answers the three calls the plug-in makes, from settings (environment):
 *   DENTRIX_CONNECTION_STRING  the ODBC connection string to Dentrix's database
 *                              (default: the PostgreSQL stand-in on this machine)
 *   DENTRIX_VERSION            the Dentrix version (default 16.5)
 */
#include <stdio.h>
#include <stdlib.h>

#define DEFAULT_CONNECTION_STRING \
    "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=dentrix;Uid=dentrix;Pwd=dentrix;ByteaAsLongVarBinary=1;CommLog=0;"

/* 0 when the key file can be read, otherwise an error code */
int DENTRIXAPI_RegisterUser(const char *keyFilePath)
{
    FILE *keyFile = keyFilePath ? fopen(keyFilePath, "rb") : NULL;
    if (keyFile == NULL)
        return 2;
    fclose(keyFile);
    return 0;
}

void DENTRIXAPI_GetConnectionString(const char *userId, const char *password, char *connectionString, int size)
{
    const char *setting = getenv("DENTRIX_CONNECTION_STRING");
    (void)userId;
    (void)password;
    if (connectionString != NULL && size > 0)
        snprintf(connectionString, (size_t)size, "%s", setting && *setting ? setting : DEFAULT_CONNECTION_STRING);
}

float DENTRIXAPI_GetDentrixVersion(void)
{
    const char *setting = getenv("DENTRIX_VERSION");
    return setting && *setting ? strtof(setting, NULL) : 16.5f;
}
