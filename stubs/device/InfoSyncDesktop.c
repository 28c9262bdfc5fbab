/*
 * Stand-in for the mobile device's desktop library that Sync imports (CopyFileToDevice), used to
 * run and test the program here. It copies the file into a folder that stands for the device:
 * $KB_DEVICE_DIR, or "device" in the current folder when that is not set. Backslashes in the
 * names are read as folder separators. It answers 0 (false) when it cannot copy.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

static void to_slashes(char *path)
{
	for (; *path; path++)
		if (*path == '\\')
			*path = '/';
}

/* creates the folder and the folders above it, like mkdir -p */
static int make_folders(char *path)
{
	char *p;
	for (p = path + 1; *p; p++)
	{
		if (*p == '/')
		{
			*p = 0;
			mkdir(path, 0755);
			*p = '/';
		}
	}
	return mkdir(path, 0755) == 0 || errno == EEXIST;
}

int CopyFileToDevice(const char *sourceFolder, const char *sourceFile, const char *destFolder, const char *destFile)
{
	const char *device = getenv("KB_DEVICE_DIR");
	char source[4096], folder[4096], dest[4096], buffer[8192];
	FILE *in, *out;
	size_t count;
	int ok = 1;

	if (device == NULL || *device == 0)
		device = "device";
	snprintf(source, sizeof source, "%s/%s", sourceFolder, sourceFile);
	snprintf(folder, sizeof folder, "%s/%s", device, destFolder);
	to_slashes(source);
	to_slashes(folder);
	if (!make_folders(folder))
		return 0;
	snprintf(dest, sizeof dest, "%s/%s", folder, destFile);

	in = fopen(source, "rb");
	if (in == NULL)
		return 0;
	out = fopen(dest, "wb");
	if (out == NULL)
	{
		fclose(in);
		return 0;
	}
	while ((count = fread(buffer, 1, sizeof buffer, in)) > 0)
	{
		if (fwrite(buffer, 1, count, out) != count)
		{
			ok = 0;
			break;
		}
	}
	fclose(in);
	if (fclose(out) != 0)
		ok = 0;
	return ok;
}
