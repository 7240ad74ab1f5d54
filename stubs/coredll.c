/*
 * Stand-in for the power calls of coredll.dll, the handheld's system library, built into
 * libcoredll.so beside ECompasGPS.exe, where Mono finds it for DllImport("coredll").
 * Power control is the device's: SetSystemPowerState only reports the request on stderr.
 * GetSystemPowerStatusEx reads the host's /sys/class/power_supply; 255 is "unknown".
 */
#include <dirent.h>
#include <stdio.h>
#include <string.h>

typedef struct
{
	unsigned char ACLineStatus;
	unsigned char BatteryFlag;
	unsigned char BatteryLifePercent;
	unsigned char Reserved1;
	unsigned int BatteryLifeTime;
	unsigned int BatteryFullLifeTime;
	unsigned char Reserved2;
	unsigned char BackupBatteryFlag;
	unsigned char BackupBatteryLifePercent;
	unsigned char Reserved3;
	unsigned int BackupBatteryLifeTime;
	unsigned int BackupBatteryFullLifeTime;
} SYSTEM_POWER_STATUS_EX;

int SetSystemPowerState(const char *state, unsigned int flags, unsigned int options)
{
	fprintf(stderr, "SetSystemPowerState 0x%08X\n", flags);
	return 0;
}

/* Reads the first line of /sys/class/power_supply/<supply>/<name>; 0 when it is missing. */
static int ReadSupply(const char *supply, const char *name, char *value, int size)
{
	char path[512];
	FILE *f;
	snprintf(path, sizeof(path), "/sys/class/power_supply/%s/%s", supply, name);
	f = fopen(path, "r");
	if (f == NULL) return 0;
	if (fgets(value, size, f) == NULL) value[0] = 0;
	fclose(f);
	value[strcspn(value, "\n")] = 0;
	return 1;
}

unsigned int GetSystemPowerStatusEx(SYSTEM_POWER_STATUS_EX *status, int update)
{
	DIR *dir;
	struct dirent *entry;
	char type[64], value[64];
	int percent;

	memset(status, 255, sizeof(*status));
	dir = opendir("/sys/class/power_supply");
	if (dir == NULL) return 1;
	while ((entry = readdir(dir)) != NULL)
	{
		if (entry->d_name[0] == '.' || !ReadSupply(entry->d_name, "type", type, sizeof(type))) continue;
		if ((strcmp(type, "Mains") == 0 || strcmp(type, "USB") == 0) && ReadSupply(entry->d_name, "online", value, sizeof(value)))
		{
			if (status->ACLineStatus != 1) status->ACLineStatus = strcmp(value, "1") == 0 ? 1 : 0;
		}
		if (strcmp(type, "Battery") == 0 && ReadSupply(entry->d_name, "capacity", value, sizeof(value)) && sscanf(value, "%d", &percent) == 1)
		{
			status->BatteryLifePercent = (unsigned char)percent;
		}
	}
	closedir(dir);
	return 1;
}
