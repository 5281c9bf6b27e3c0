/*
 * A plain stand-in for the Windows calls that Program.exe makes (USER32, GDI32, COMCTL32,
 * SHELL32) and the three C-runtime ones it calls (_encode_pointer, _decode_pointer, _cexit).
 * It is not Windows: it keeps a headless list of windows and objects, takes the user's actions
 * from standard input (GetMessageA) and prints, one line each, what a user would see change.
 * It implements only what the program calls; every state it reports comes from those calls.
 *
 * Input lines: tab N, command N, click N, hover N, close (see README.md).
 * The program's WPARAM and LPARAM are 32-bit: a struct handed over in an LPARAM lies below 2 GiB.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <unistd.h>

typedef intptr_t HANDLE; /* every handle: the index of an object, plus one */
typedef int (*WNDPROC)(HANDLE, unsigned, unsigned, int); /* the program's procedures */
typedef int (*BUILTIN)(HANDLE, unsigned, unsigned, intptr_t); /* the stand-in's, pointer-sized lParam */

/* The layouts that src/Types.cs declares. */
typedef struct { HANDLE hwnd; unsigned message, wParam; int lParam; } MSG;
typedef struct { unsigned cbSize; void *lpfnWndProc; HANDLE hInstance; const char *lpszClassName; } WNDCLASSEXA;
typedef struct { unsigned mask; const char *pszText; } TCITEMA;
typedef struct { HANDLE hwndFrom; unsigned code; } NMHDR;
typedef struct { int left, top; } RECT;
typedef struct { HANDLE hwndItem, hDC; RECT rcItem; } DRAWITEMSTRUCT;
typedef struct { unsigned char lfUnderline; } LOGFONTA;

enum { WM_CREATE = 1, WM_DESTROY = 2, WM_CLOSE = 16, WM_SETCURSOR = 32, WM_DRAWITEM = 43, WM_NOTIFY = 78,
	WM_INITDIALOG = 272, WM_COMMAND = 273, WM_LBUTTONDOWN = 513, WM_LBUTTONUP = 514,
	WS_VISIBLE = 0x10000000, WS_CHILD = 0x40000000, TCN_SELCHANGE = -551,
	PBM_SETPOS = 1026, PBM_SETRANGE32 = 1030, PBM_GETPOS = 1032, PBM_SETMARQUEE = 1034,
	TCM_INSERTITEMA = 4871, TCM_GETCURSEL = 4875, IDC_ARROW = 32512, IDC_HAND = 32649 };

enum { FREE, WINDOW, ICON, CURSOR, FONT, DC };

typedef struct {
	int kind;
	/* a window */
	int cls, id, ended, result;
	char text[256];
	HANDLE parent;
	unsigned style;
	void *proc, *dlgproc;
	int count, cursel;   /* a tab control */
	int lo, hi, pos, marquee; /* a progress bar */
	int res;             /* an icon or cursor: its resource id */
	int underline;       /* a font */
	HANDLE font;         /* a DC */
	unsigned color;
} Obj;

static Obj objs[1024];
static struct { char name[64]; void *proc; HANDLE iconsm; } classes[16];
static int nclasses;
static HANDLE modal[16], cursor; /* the dialogs running their loop, innermost last */
static int nmodal, quit, quitcode;

int DefWindowProcA(HANDLE h, unsigned m, unsigned w, int l);
int SendMessageA(HANDLE h, unsigned m, unsigned w, intptr_t l);

static void say(const char *format, ...)
{
	va_list args;
	va_start(args, format);
	vprintf(format, args);
	va_end(args);
	putchar('\n');
	fflush(stdout);
}

static Obj *obj(HANDLE h, int kind)
{
	return (h > 0 && h <= (HANDLE)(sizeof objs / sizeof *objs) && objs[h - 1].kind == kind) ? &objs[h - 1] : NULL;
}

static HANDLE new_obj(int kind)
{
	for (size_t i = 0; i < sizeof objs / sizeof *objs; i++)
		if (objs[i].kind == FREE) {
			memset(&objs[i], 0, sizeof objs[i]);
			objs[i].kind = kind;
			return (HANDLE)i + 1;
		}
	fprintf(stderr, "win32 stand-in: out of handles\n");
	abort();
}

/* One page below 2 GiB for the structs that go out in a 32-bit LPARAM. */
static char *low_page(void)
{
	static char *page;
	for (uintptr_t a = 0x10000000; !page && a < 0x80000000u; a += 0x1000000) {
		void *p = mmap((void *)a, 4096, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (p != MAP_FAILED && (uintptr_t)p < 0x80000000u)
			page = p;
		else if (p != MAP_FAILED)
			munmap(p, 4096);
	}
	if (!page) {
		fprintf(stderr, "win32 stand-in: no memory below 2 GiB\n");
		abort();
	}
	return page;
}

static void describe(char *out, size_t size, HANDLE h)
{
	Obj *w = obj(h, WINDOW);
	snprintf(out, size, "%s %d \"%s\"", classes[w->cls].name, w->id, w->text);
}

static void set_visible(HANDLE h, int visible)
{
	Obj *w = obj(h, WINDOW);
	char desc[400];
	if (!visible == !(w->style & WS_VISIBLE))
		return;
	w->style ^= WS_VISIBLE;
	describe(desc, sizeof desc, h);
	if (visible && classes[w->cls].iconsm)
		say("show %s icon %d", desc, obj(classes[w->cls].iconsm, ICON)->res);
	else
		say("%s %s", visible ? "show" : "hide", desc);
}

static int tab_proc(HANDLE h, unsigned m, unsigned w, intptr_t l);
static int progress_proc(HANDLE h, unsigned m, unsigned w, intptr_t l);
static int button_proc(HANDLE h, unsigned m, unsigned w, intptr_t l);
static int dialog_proc(HANDLE h, unsigned m, unsigned w, intptr_t l);

/* Calls a window procedure: the stand-in's own get lParam whole, the program's its low 32 bits. */
static int call(void *proc, HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	if (proc == (void *)tab_proc || proc == (void *)progress_proc || proc == (void *)button_proc || proc == (void *)dialog_proc)
		return ((BUILTIN)proc)(h, m, w, l);
	return ((WNDPROC)proc)(h, m, w, (int)l);
}

static void notify(HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	Obj *child = obj(h, WINDOW);
	SendMessageA(child->parent, m, w, l);
}

static int tab_proc(HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	Obj *tab = obj(h, WINDOW);
	int item = (int)(l & 0xFFFF);
	NMHDR *nmhdr;
	switch (m) {
	case TCM_INSERTITEMA:
		say("tab item %u \"%s\"", w, ((TCITEMA *)l)->pszText);
		if (tab->count++ == 0)
			tab->cursel = 0;
		return (int)w;
	case TCM_GETCURSEL:
		return tab->count ? tab->cursel : -1;
	case WM_LBUTTONDOWN: /* a click on the item at x (the low word of lParam) */
		if (item >= tab->count || item == tab->cursel)
			return 0;
		tab->cursel = item;
		say("tab select %d", tab->cursel);
		nmhdr = (NMHDR *)low_page();
		nmhdr->hwndFrom = h;
		nmhdr->code = (unsigned)TCN_SELCHANGE;
		notify(h, WM_NOTIFY, (unsigned)tab->id, (intptr_t)nmhdr);
		return 0;
	}
	return DefWindowProcA(h, m, w, (int)l);
}

static int progress_proc(HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	Obj *bar = obj(h, WINDOW);
	int old = bar->pos, pos = (int)w;
	switch (m) {
	case PBM_SETRANGE32:
		bar->lo = (int)w;
		bar->hi = (int)l;
		return 0;
	case PBM_SETPOS:
		bar->pos = pos < bar->lo ? bar->lo : pos > bar->hi ? bar->hi : pos;
		if (bar->pos != old)
			say("progress %d at %d", bar->id, bar->pos);
		return old;
	case PBM_GETPOS:
		return bar->pos;
	case PBM_SETMARQUEE:
		if (!w != !bar->marquee)
			say("progress %d marquee %s", bar->id, w ? "on" : "off");
		bar->marquee = w != 0;
		return 1;
	}
	return DefWindowProcA(h, m, w, (int)l);
}

static int button_proc(HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	if (m == WM_LBUTTONUP) { /* BN_CLICKED (0) in the high word */
		notify(h, WM_COMMAND, (unsigned)obj(h, WINDOW)->id, (int)h);
		return 0;
	}
	return DefWindowProcA(h, m, w, (int)l);
}

/* The class procedure of dialogs: the program's dialog procedure first, then the defaults. */
static int dialog_proc(HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	Obj *dlg = obj(h, WINDOW);
	int handled = dlg->dlgproc ? call(dlg->dlgproc, h, m, w, l) : 0;
	if (handled)
		return handled;
	if (m == WM_CLOSE) /* as IDCANCEL (2) */
		return SendMessageA(h, WM_COMMAND, 2, 0);
	return DefWindowProcA(h, m, w, (int)l);
}

static int find_class(const char *name)
{
	static const struct { const char *name; void *proc; } builtin[] = {
		{ "SysTabControl32", (void *)tab_proc }, { "msctls_progress32", (void *)progress_proc },
		{ "Button", (void *)button_proc }, { "Static", (void *)DefWindowProcA }, { "#32770", (void *)dialog_proc } };
	if (!nclasses)
		for (; nclasses < (int)(sizeof builtin / sizeof *builtin); nclasses++) {
			strcpy(classes[nclasses].name, builtin[nclasses].name);
			classes[nclasses].proc = builtin[nclasses].proc;
		}
	for (int i = 0; i < nclasses; i++)
		if (!strcasecmp(classes[i].name, name))
			return i;
	return -1;
}

unsigned short RegisterClassExA(const WNDCLASSEXA *wc)
{
	if (find_class(wc->lpszClassName) >= 0 || nclasses == (int)(sizeof classes / sizeof *classes))
		return 0;
	snprintf(classes[nclasses].name, sizeof classes[nclasses].name, "%s", wc->lpszClassName);
	classes[nclasses].proc = wc->lpfnWndProc;
	return (unsigned short)(0xC000 + nclasses++);
}

HANDLE CreateWindowExA(unsigned ex, const char *cls, const char *text, unsigned style, int x, int y, int cx, int cy,
	HANDLE parent, HANDLE menu, HANDLE instance, void *param)
{
	int c = find_class(cls);
	HANDLE h;
	Obj *w;
	if (c < 0) {
		fprintf(stderr, "win32 stand-in: no window class %s\n", cls);
		return 0;
	}
	h = new_obj(WINDOW);
	w = obj(h, WINDOW);
	w->cls = c;
	w->proc = classes[c].proc;
	w->parent = parent;
	w->id = (style & WS_CHILD) ? (int)menu : 0;
	w->style = style & ~WS_VISIBLE;
	snprintf(w->text, sizeof w->text, "%s", text ? text : "");
	call(w->proc, h, WM_CREATE, 0, 0);
	set_visible(h, (style & WS_VISIBLE) != 0);
	return h;
}

int ShowWindow(HANDLE h, int show)
{
	int was = (obj(h, WINDOW)->style & WS_VISIBLE) != 0;
	set_visible(h, show != 0); /* 0 is SW_HIDE */
	return was;
}

int UpdateWindow(HANDLE h)
{
	return obj(h, WINDOW) != NULL;
}

int DestroyWindow(HANDLE h)
{
	Obj *w = obj(h, WINDOW);
	if (!w)
		return 0;
	set_visible(h, 0);
	call(w->proc, h, WM_DESTROY, 0, 0);
	for (size_t i = 0; i < sizeof objs / sizeof *objs; i++)
		if (objs[i].kind == WINDOW && objs[i].parent == h) {
			objs[i].style &= ~WS_VISIBLE; /* they go with their parent */
			DestroyWindow((HANDLE)i + 1);
		}
	w->kind = FREE;
	return 1;
}

HANDLE SetCursor(HANDLE h);
HANDLE LoadCursorA(HANDLE instance, const char *name);

int DefWindowProcA(HANDLE h, unsigned m, unsigned w, int l)
{
	if (m == WM_CLOSE)
		DestroyWindow(h);
	if (m == WM_SETCURSOR) { /* the class cursor: the arrow */
		SetCursor(LoadCursorA(0, (const char *)IDC_ARROW));
		return 1;
	}
	return 0;
}

void PostQuitMessage(int code)
{
	quit = 1;
	quitcode = code;
}

/* lParam is pointer-sized for TCM_INSERTITEMA; the program's int declaration leaves its upper half undefined. */
int SendMessageA(HANDLE h, unsigned m, unsigned w, intptr_t l)
{
	Obj *win = obj(h, WINDOW);
	return win ? call(win->proc, h, m, w, l) : 0;
}

HANDLE GetDlgItem(HANDLE dlg, int id)
{
	for (size_t i = 0; i < sizeof objs / sizeof *objs; i++)
		if (objs[i].kind == WINDOW && objs[i].parent == dlg && objs[i].id == id)
			return (HANDLE)i + 1;
	return 0;
}

int SendDlgItemMessageA(HANDLE dlg, int id, unsigned m, unsigned w, int l)
{
	return SendMessageA(GetDlgItem(dlg, id), m, w, l);
}

int GetWindowLongA(HANDLE h, int index)
{
	Obj *w = obj(h, WINDOW);
	return (w && index == -16) ? (int)w->style : 0; /* GWL_STYLE */
}

int SetWindowLongA(HANDLE h, int index, int value)
{
	Obj *w = obj(h, WINDOW);
	int old = GetWindowLongA(h, index);
	if (!w || index != -16)
		return 0;
	w->style = ((unsigned)value & ~WS_VISIBLE) | (w->style & WS_VISIBLE);
	set_visible(h, (value & WS_VISIBLE) != 0);
	return old;
}

intptr_t SetWindowLongPtrA(HANDLE h, int index, intptr_t value)
{
	Obj *w = obj(h, WINDOW);
	void *old;
	if (!w || index != -4) /* GWL_WNDPROC */
		return 0;
	old = w->proc;
	w->proc = (void *)value;
	return (intptr_t)old;
}

int CallWindowProcA(void *proc, HANDLE h, unsigned m, unsigned w, int l)
{
	return call(proc, h, m, w, l);
}

int GetWindowTextA(HANDLE h, char *buffer, int size)
{
	Obj *w = obj(h, WINDOW);
	if (!w || size <= 0)
		return 0;
	snprintf(buffer, (size_t)size, "%s", w->text);
	return (int)strlen(buffer);
}

int InitCommonControlsEx(const void *icc)
{
	return 1;
}

/* The top window that input goes to: the innermost dialog, else the program's first window. */
static HANDLE active(void)
{
	if (nmodal)
		return modal[nmodal - 1];
	for (size_t i = 0; i < sizeof objs / sizeof *objs; i++)
		if (objs[i].kind == WINDOW && !objs[i].parent)
			return (HANDLE)i + 1;
	return 0;
}

static HANDLE find(HANDLE top, int cls, int id)
{
	for (size_t i = 0; i < sizeof objs / sizeof *objs; i++) {
		HANDLE a = objs[i].parent;
		if (objs[i].kind != WINDOW || (cls >= 0 && objs[i].cls != cls) || (cls < 0 && objs[i].id != id))
			continue;
		while (a && a != top)
			a = obj(a, WINDOW)->parent;
		if (a)
			return (HANDLE)i + 1;
	}
	return 0;
}

int GetMessageA(MSG *msg, HANDLE filter, unsigned min, unsigned max)
{
	char line[256], word[32];
	int n = 0;
	memset(msg, 0, sizeof *msg);
	while (!quit && fgets(line, sizeof line, stdin)) {
		int fields = sscanf(line, "%31s %d", word, &n);
		msg->hwnd = 0;
		if (fields == 2 && !strcmp(word, "tab")) {
			msg->hwnd = find(active(), find_class("SysTabControl32"), 0);
			msg->message = WM_LBUTTONDOWN;
			msg->lParam = n & 0xFFFF;
		} else if (fields == 2 && !strcmp(word, "command")) {
			for (msg->hwnd = active(); obj(msg->hwnd, WINDOW) && obj(msg->hwnd, WINDOW)->parent; )
				msg->hwnd = obj(msg->hwnd, WINDOW)->parent; /* the owner of all dialogs */
			msg->message = WM_COMMAND;
			msg->wParam = (unsigned)n;
		} else if (fields == 2 && !strcmp(word, "click")) {
			msg->hwnd = find(active(), -1, n);
			msg->message = WM_LBUTTONUP;
		} else if (fields == 2 && !strcmp(word, "hover")) {
			msg->hwnd = find(active(), -1, n);
			msg->message = WM_SETCURSOR;
			msg->wParam = (unsigned)msg->hwnd;
			msg->lParam = 1 | (0x200 << 16); /* HTCLIENT, WM_MOUSEMOVE */
		} else if (fields == 1 && !strcmp(word, "close")) {
			msg->hwnd = active();
			msg->message = WM_CLOSE;
		}
		if (msg->hwnd)
			return 1;
		if (fields > 0)
			fprintf(stderr, "win32 stand-in: cannot use: %s", line);
	}
	msg->wParam = (unsigned)quitcode;
	return 0;
}

int TranslateMessage(const MSG *msg)
{
	return 0;
}

int DispatchMessageA(const MSG *msg)
{
	return SendMessageA(msg->hwnd, msg->message, msg->wParam, msg->lParam);
}

/* The dialog templates come from Program.rc beside the program (this library lies there too). */
static FILE *open_rc(void)
{
	Dl_info info;
	char path[4096];
	const char *slash;
	if (!dladdr((void *)open_rc, &info) || !(slash = strrchr(info.dli_fname, '/')))
		return fopen("Program.rc", "r");
	snprintf(path, sizeof path, "%.*s/Program.rc", (int)(slash - info.dli_fname), info.dli_fname);
	return fopen(path, "r");
}

int DialogBoxParamA(HANDLE instance, const char *name, HANDLE owner, void *proc, int param)
{
	char line[512], word[32], text[256], caption[256] = "";
	int id = (int)(intptr_t)name, n, state = 0, result;
	struct { char text[256]; int id; int button; unsigned style; } controls[32];
	int ncontrols = 0;
	FILE *rc = open_rc();
	HANDLE dlg, first = 0;
	char *page = low_page();
	while (rc && fgets(line, sizeof line, rc)) {
		if (state == 0) {
			if (sscanf(line, "%d %31s", &n, word) == 2 && n == id && !strncmp(word, "DIALOG", 6))
				state = 1;
		} else if (sscanf(line, " %31s", word) != 1) {
			continue;
		} else if (!strcmp(word, "CAPTION")) {
			sscanf(line, " CAPTION \"%255[^\"]\"", caption);
		} else if (!strcmp(word, "BEGIN")) {
			state = 2;
		} else if (!strcmp(word, "END")) {
			break;
		} else if (state == 2 && ncontrols < 32 && sscanf(line, " %31s \"%255[^\"]\" , %d", word, text, &n) == 3) {
			strcpy(controls[ncontrols].text, text);
			controls[ncontrols].id = n;
			controls[ncontrols].button = strstr(word, "PUSHBUTTON") != NULL;
			controls[ncontrols++].style = !strcmp(word, "DEFPUSHBUTTON"); /* BS_DEFPUSHBUTTON */
		}
	}
	if (rc)
		fclose(rc);
	if (state == 0) {
		fprintf(stderr, "win32 stand-in: no dialog %d in Program.rc\n", id);
		return -1;
	}
	dlg = CreateWindowExA(0, "#32770", caption, 0, 0, 0, 0, 0, owner, 0, instance, NULL);
	obj(dlg, WINDOW)->id = id;
	obj(dlg, WINDOW)->dlgproc = proc;
	for (int i = 0; i < ncontrols; i++) {
		HANDLE c = CreateWindowExA(0, controls[i].button ? "Button" : "Static", controls[i].text,
			WS_CHILD | WS_VISIBLE | controls[i].style, 0, 0, 0, 0, dlg, controls[i].id, instance, NULL);
		first = first ? first : c;
	}
	modal[nmodal++] = dlg;
	call(obj(dlg, WINDOW)->proc, dlg, WM_INITDIALOG, (unsigned)first, param);
	if (!obj(dlg, WINDOW)->ended) {
		set_visible(dlg, 1);
		for (size_t i = 0; i < sizeof objs / sizeof *objs; i++) {
			DRAWITEMSTRUCT *dis = (DRAWITEMSTRUCT *)(page + 64);
			if (objs[i].kind != WINDOW || objs[i].parent != dlg || (objs[i].style & 15) != 11) /* BS_OWNERDRAW */
				continue;
			dis->hwndItem = (HANDLE)i + 1;
			dis->hDC = new_obj(DC);
			dis->rcItem.left = dis->rcItem.top = 0;
			SendMessageA(dlg, WM_DRAWITEM, (unsigned)objs[i].id, (intptr_t)dis);
			obj(dis->hDC, DC)->kind = FREE;
		}
	}
	while (!obj(dlg, WINDOW)->ended) {
		MSG msg;
		if (!GetMessageA(&msg, 0, 0, 0))
			break;
		TranslateMessage(&msg);
		DispatchMessageA(&msg);
	}
	result = obj(dlg, WINDOW)->ended ? obj(dlg, WINDOW)->result : -1;
	nmodal--;
	DestroyWindow(dlg);
	return result;
}

int EndDialog(HANDLE h, int result)
{
	Obj *dlg = obj(h, WINDOW);
	if (!dlg)
		return 0;
	if (!dlg->ended)
		say("dialog %d ends with %d", dlg->id, result);
	dlg->ended = 1;
	dlg->result = result;
	return 1;
}

/* An icon or cursor resource (name is its id) is loaded once and shared, as Windows does. */
static HANDLE load(int kind, const char *name)
{
	HANDLE h;
	for (size_t i = 0; i < sizeof objs / sizeof *objs; i++)
		if (objs[i].kind == kind && objs[i].res == (int)(intptr_t)name)
			return (HANDLE)i + 1;
	h = new_obj(kind);
	obj(h, kind)->res = (int)(intptr_t)name;
	return h;
}

HANDLE LoadIconA(HANDLE instance, const char *name)
{
	return load(ICON, name);
}

HANDLE LoadCursorA(HANDLE instance, const char *name)
{
	return load(CURSOR, name);
}

HANDLE SetCursor(HANDLE h)
{
	HANDLE old = cursor;
	Obj *c = obj(h, CURSOR);
	if (h != cursor && c)
		say("cursor %s", c->res == IDC_HAND ? "hand" : c->res == IDC_ARROW ? "arrow" : "other");
	cursor = h;
	return old;
}

unsigned SetClassLongA(HANDLE h, int index, int value)
{
	Obj *w = obj(h, WINDOW);
	HANDLE old;
	if (!w || index != -34 || !obj(value, ICON)) /* GCL_HICONSM */
		return 0;
	old = classes[w->cls].iconsm;
	classes[w->cls].iconsm = value;
	say("class %s icon %d", classes[w->cls].name, obj(value, ICON)->res);
	return (unsigned)old;
}

HANDLE GetStockObject(int index)
{
	static HANDLE stock[32];
	if (index < 0 || index >= 32)
		return 0;
	if (!stock[index])
		stock[index] = new_obj(FONT); /* the program asks only for DEFAULT_GUI_FONT (17) */
	return stock[index];
}

int GetObjectA(HANDLE h, int size, void *buffer)
{
	Obj *f = obj(h, FONT);
	LOGFONTA lf;
	if (!f || size < (int)sizeof lf)
		return 0;
	lf.lfUnderline = (unsigned char)f->underline;
	memcpy(buffer, &lf, sizeof lf);
	return (int)sizeof lf;
}

HANDLE CreateFontIndirectA(const LOGFONTA *lf)
{
	HANDLE h = new_obj(FONT);
	obj(h, FONT)->underline = lf->lfUnderline != 0;
	return h;
}

HANDLE SelectObject(HANDLE dc, HANDLE h)
{
	Obj *d = obj(dc, DC);
	HANDLE old;
	if (!d || !obj(h, FONT))
		return 0;
	old = d->font;
	d->font = h;
	return old;
}

unsigned SetTextColor(HANDLE dc, unsigned color)
{
	Obj *d = obj(dc, DC);
	unsigned old;
	if (!d)
		return 0xFFFFFFFFu; /* CLR_INVALID */
	old = d->color;
	d->color = color;
	return old;
}

int TextOutA(HANDLE dc, int x, int y, const char *text, int length)
{
	Obj *d = obj(dc, DC);
	Obj *f;
	if (!d)
		return 0;
	f = obj(d->font, FONT);
	say("text \"%.*s\" color #%02x%02x%02x%s", length, text, d->color & 0xFF, (d->color >> 8) & 0xFF,
		(d->color >> 16) & 0xFF, f && f->underline ? " underlined" : "");
	return 1;
}

HANDLE ShellExecuteA(HANDLE h, const char *verb, const char *file, const char *params, const char *dir, int show)
{
	say("shell %s \"%s\"", verb ? verb : "open", file);
	return 33; /* above 32: done */
}

static uintptr_t cookie(void)
{
	static uintptr_t value;
	if (!value)
		value = ((uintptr_t)getpid() * (uintptr_t)0x9E3779B97F4A7C15u) | 1;
	return value;
}

void *_encode_pointer(void *p)
{
	return (void *)((uintptr_t)p ^ cookie());
}

void *_decode_pointer(void *p)
{
	return (void *)((uintptr_t)p ^ cookie());
}

void _cexit(void)
{
	fflush(NULL);
}
